/*
 * Toy grid object that finds its DolphinDuo child, including inactive ones, once all objects have
 * loaded, and starts its jump loop.
 */
using UnityEngine;

public class DolphinDuoGridObject : ToyGridObject
{
    protected DolphinDuo m_DolphinDuo;

    protected override void OnAllObjectsLoaded()
    {
        base.OnAllObjectsLoaded();

        m_DolphinDuo = GetComponentInChildren<DolphinDuo>(true);
        m_DolphinDuo.Init();
    }

    [ContextMenu("FindAndAssignAutoLoader")]
    protected override void FindAndAssignAutoLoader()
    {
        base.FindAndAssignAutoLoader();
    }
}
