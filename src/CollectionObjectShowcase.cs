/*
 * Extends the collection showcase so that the spawned object is destroyed when the showcase
 * coroutine finishes and also when it is stopped early.
 */
using TelraTia.Extensions;
using System.Collections;
using UnityEngine;

public class CollectionObjectShowcase : CollectionShowcase
{
    protected override IEnumerator Showcase(GameObject spawnedObject)
    {
        yield return base.Showcase(spawnedObject);
        DestroySpawnedObject();
    }

    protected override void StopShowcaseCoroutine()
    {
        base.StopShowcaseCoroutine();
        DestroySpawnedObject();
    }
}
