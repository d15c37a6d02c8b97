using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class ToyStoreData : MonoBehaviour
{
    #region Members

    #region Constants

    /// <summary>
    /// X and Z scale the local position, while Y is added. For example, local (2, 0, 3) moves to
    /// (2.3, 0.5, 3.99).
    /// </summary>
    protected static readonly Vector3 TOY_OFFSET = new Vector3(1.15f, 0.5f, 1.33f);

    protected const string LANDANO_ATLAS_OF_BAG = "";
    protected const float MOVE_TO_END_POS_TIME = 0.8f;

    #endregion Constants

    #region Events

    /// <summary>
    /// Trigger when 3d and 2d asset reach the payoff position
    /// </summary>
    public System.Action m_OnPayOffPosition;
    /// <summary>
    /// Call when 3d asset is hidden
    /// </summary>
    public System.Action m_On3DAssetHidden;

    /// <summary>
    /// Trigger when the 2d asset is shown
    /// </summary>
    public System.Action m_On2DAssetShown;

    /// <summary>
    /// Trigger when 2D asset reach movetoEnd positon
    /// </summary>
    public System.Action m_On2DAssetMoveEndPosDone;

    #endregion Events

    #region Editor

    [SerializeField] protected GameObject m_Object3D = null;
    [SerializeField] protected ParticleSystem m_AppearingParticles = null;
    [SerializeField] protected BudgeSprite m_SpritIcon;

    #endregion Editor

    #region Private

    private bool m_IsFree;

    #endregion Private

    #endregion Members

    #region Properties

    public GameObject Asset2DGameObject
    {
        get
        {
            return m_SpritIcon.gameObject;
        }
    }

    #endregion Properties

    #region Unity methods

    /// <summary>
    /// Only two of the four callbacks are cleared here.
    /// </summary>
    protected void OnDestroy()
    {
        m_OnPayOffPosition = null;
        m_On3DAssetHidden = null;
    }

    #endregion Unity methods

    #region Public methods

    /// <summary>
    /// Hide 3d preview
    /// </summary>
    public void Hide3dAsset()
    {
        m_Object3D.SetActive(false);
        On3DAssetHidden();
    }

    /// <summary>
    /// Move to payoff position
    /// </summary>
    /// <param name="delay"> you can add a value of delay </param>
    public void MoveToPayOffPosition(float delay)
    {
        m_AppearingParticles.Play();
        Vector3 movePos = transform.localPosition;

        movePos.x = movePos.x * TOY_OFFSET.x;
        movePos.y = movePos.y + TOY_OFFSET.y;
        movePos.z = movePos.z * TOY_OFFSET.z;

        // The particles start at once, but the move waits for the delay and then takes 1 second
        // before the payoff callback fires.
        transform.DOLocalMove(movePos, 1).OnComplete(OnPayoffPossition).SetDelay(delay);
    }

    /// <summary>
    /// Init and show the 2d version of toy
    /// </summary>
    /// <param name="isFree"> a boolean to tell if the toy is available to buy or not </param>
    /// <param name="pos"> position for start animate </param>
    public void TurnInto2dAsset(bool isFree, Vector3 pos)
    {
        Hide3dAsset();
        InitLandanoSprite(isFree);
        Show2DAsset(pos);
    }

    /// <summary>
    /// Move 2d version of toy to the destination
    /// </summary>
    /// <param name="pos"> position to move to </param>
    /// <param name="delay"> delay </param>
    /// <param name="onDone"> Action when move done </param>
    public void MovetoDestination(Vector3 pos, float delay, Action onDone = null)
    {
        // Replaces any earlier callback, so only the latest caller is notified.
        m_On2DAssetMoveEndPosDone = onDone;

        //find center point
        Vector3 centerPointDifference = (transform.position + pos) / 2;

        //somewhat randomize
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            centerPointDifference.x += UnityEngine.Random.Range(-100f, -50f);
        }
        else
        {
            centerPointDifference.x += UnityEngine.Random.Range(100f, 50f);
        }
        Vector3[] path = new Vector3[] { this.transform.position, centerPointDifference, pos };
        transform.DOPath(path, MOVE_TO_END_POS_TIME, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.InQuad).SetDelay(delay).
        OnComplete(OnMoveEndDone);

        // Runs alongside the path tween with the same delay and duration, so the icon shrinks to
        // nothing as it arrives.
        transform.DOScale(Vector3.zero, MOVE_TO_END_POS_TIME).SetEase(Ease.InExpo).SetDelay(delay);
    }

    #endregion Public methods

    #region Private methods

    /// <summary>
    /// Trigger on moveto end postion is done
    /// </summary>
    protected void OnMoveEndDone()
    {
        if (m_On2DAssetMoveEndPosDone != null)
        {
            m_On2DAssetMoveEndPosDone();
        }
    }

    /// <summary>
    /// setup landanoSprite for toy icon
    /// </summary>
    /// <param name="isFree"> a boolean to tell if the toy is available to buy or not </param>
    protected void InitLandanoSprite(bool isFree)
    {
        // Terrain and water items get no icon, and Show2DAsset skips them by the same name check.
        if (name.Contains("Terrain") || name.Contains("Water"))
            return;

        if (isFree)
        {
            // Once set, m_IsFree is never reset, so later calls to Show2DAsset keep using the z
            // override.
            m_IsFree = true;
            BudgeSpriteAtlasData collectionItem = GenericFunctions.GetAtlasDataForItem(name);
            m_SpritIcon.SwitchCollectionAndSprite(collectionItem, name);
            // Multiplies the current scale, so every free call grows the icon by another 1.5x.
            m_SpritIcon.transform.localScale *= 1.5f;
        }
        else
        {
            // Toys that are not free show the generic bag sprite instead of their own icon.
            BudgeSpriteAtlasData spritedata = GenericFunctions.BagAtlasData;
            m_SpritIcon.SwitchCollectionAndSprite(spritedata, "Bag");
        }
        m_SpritIcon.transform.eulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Set postion and enable 2d budgesprite and then play appearing particles
    /// </summary>
    protected void Show2DAsset(Vector3 pos)
    {
        if (name.Contains("Terrain") || name.Contains("Water"))
            return;

        if (m_IsFree)
        {
            // Free icons are forced to a fixed depth of -400, whatever z the caller passed.
            pos.z = -400;
        }
        m_SpritIcon.transform.position = pos;
        m_SpritIcon.gameObject.SetActive(true);
        m_AppearingParticles.Play();

        // The shown callback fires 0.5 s after activation. It does not fire if the object is
        // disabled first, because that stops the coroutine.
        StartCoroutine(On2DAssetShownDelay());
    }

    protected void On2DAssetShown()
    {
        if (m_On2DAssetShown != null)
        {
            m_On2DAssetShown();
        }
    }

    protected IEnumerator On2DAssetShownDelay()
    {
        yield return new WaitForSeconds(0.5f);
        On2DAssetShown();
    }

    /// <summary>
    /// Action OnPayoffPossition call back
    /// </summary>
    protected void OnPayoffPossition()
    {
        if (m_OnPayOffPosition != null)
        {
            m_OnPayOffPosition();
        }
    }

    /// <summary>
    /// Action On3DAssetHidden call back
    /// </summary>
    protected void On3DAssetHidden()
    {
        if (m_On3DAssetHidden != null)
        {
            m_On3DAssetHidden();
        }
    }

    #endregion Private methods
}
