/*
 * A developer tool view that renders showcase builder items to textures through a dedicated
 * snapshot camera. While no capture sequence is running, OnGUI draws two buttons. One captures the
 * tray's currently selected item. The other starts a coroutine that snaps the tray to each
 * showcase id and then to "EmptyBuilder", pausing before and after every capture. Start hides the
 * main menu UI and swaps the grid shaders first. Each rendered texture is handed to
 * SavePictureToResources together with the selected item id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapScreenShotTakerView : MainMenuView
{
    protected const int IMAGE_WIDTH = 1024;
    protected const int IMAGE_HEIGHT = 1024;

    private const string TEXTURE_PATH_IPAD = "Assets/Resources/Configs/ShowcaseMaps/IpadShowcaseShots/";
    private const string TEXTURE_PATH_IPHONE = "Assets/Resources/Configs/ShowcaseMaps/IphoneShowcaseShots/";
    private const string TEXTURE_NAME_SUFFIX = "_IMG.png";
    private const string RENDER_TEXTURE_PATH = "MapScreenShot/ScreenShotTaker";

    private string TexturePath { get { return Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE ? TEXTURE_PATH_IPAD : TEXTURE_PATH_IPHONE; } }

    [Header("ScreenShot Attributes and Components")]
    [SerializeField]
    protected Camera m_SnapShotCamera = null;

    [Header("Touch Blocker")]
    [SerializeField]
    protected TouchBlocker m_TouchBlocker = null;

    [SerializeField]
    protected int m_ImageWidth = IMAGE_WIDTH;
    [SerializeField]
    protected int m_ImageHeight = IMAGE_HEIGHT;
    [SerializeField]
    protected TextureFormat m_TextureFormat = TextureFormat.RGB24;
    [SerializeField]
    protected RenderTextureFormat m_RenderTextureFormat = RenderTextureFormat.Default;

    /// <summary>
    /// Set only by TakeAllPicturesCoroutine; while it is true, OnGUI draws no buttons, so neither a
    /// single capture nor a second sequence can start mid-run.
    /// </summary>
    private bool m_IsTakingScreenShot = false;

    protected override void Awake()
    {
        base.Awake();

        // Runs on every load of this view and stores FTUX_COMPLETED as true, after the base setup.
        SaveManager.Instance.Save( "FTUX_COMPLETED" , true );
    }

    protected override void Start()
    {
        base.Start();

        //Hide UI.
        m_MainMenuUIController.gameObject.SetActive( false );
        m_TouchBlocker.gameObject.SetActive( false );

        m_IsTakingScreenShot = false;

        //Modify materials to remove dithering.
        List<Grid> gridList = new List<Grid>( GameObject.FindObjectsOfType< Grid>() );
        for( int i = 0; i < gridList.Count; i++ )
        {
            Renderer gridVisual = gridList[ i ].GridVisual;
            if( gridVisual != null )
            {
                gridVisual.material.shader = Shader.Find( "Unlit/Texture" );
            }
        }
    }

    /// <summary>
    /// OnGUI can run several times per frame, and GUI.Button returns true only on the call that
    /// handles the click.
    /// </summary>
    protected void OnGUI()
    {
        if( !m_IsTakingScreenShot )
        {
            if( GUI.Button( new Rect( 0 , 0 , 100 , 60 ) , "Take Picture" ) )
            {
                TakePicture();
            }

            if( GUI.Button( new Rect( 200 , 0 , 200 , 60 ) , "Take All Pictures" ) )
            {
                StartTakingPictureSequence();
            }
        }
    }

    protected void StartTakingPictureSequence()
    {
        m_TouchBlocker.gameObject.SetActive( true );

        StartCoroutine( TakeAllPicturesCoroutine() );
    }

    protected void TakePicture()
    {
        // The id is read from the tray's current selection, so the picture is paired with whatever
        // item the tray shows at capture time.
        String itemId = m_BuilderModeTrayScrollController.SelectedItemId;

        // Renders m_SnapShotCamera into a texture of m_ImageWidth by m_ImageHeight (1024 by 1024
        // unless changed in the inspector), using the configured texture and render texture
        // formats.
        Texture2D texture = ImageManager.RenderToTexture( m_SnapShotCamera , m_ImageWidth , m_ImageHeight , m_TextureFormat , m_RenderTextureFormat , null , true , false , RENDER_TEXTURE_PATH );
        SavePictureToResources( itemId , texture );
    }

    protected void SavePictureToResources( string itemID , Texture2D texture )
    {
    }

    IEnumerator TakeAllPicturesCoroutine()
    {
        m_IsTakingScreenShot = true;

        for( int i = 0; i < Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS.Count; i++ )
        {
            // After each snap the coroutine waits one second plus a frame so the tray and scene
            // can settle before the capture, then waits again before moving to the next id.
            m_BuilderModeTrayScrollController.SnapToItem( Global.BuilderModeSaveData.SHOWCASE_BUILDER_MODE_IDS[ i ] );
            yield return new WaitForSeconds( 1.0f );
            yield return null;

            TakePicture();
            yield return new WaitForSeconds( 1.0f );
            yield return null;
        }

        // The empty builder is captured last, after every showcase id; no wait follows it because
        // nothing else is snapped afterwards.
        m_BuilderModeTrayScrollController.SnapToItem( "EmptyBuilder" );
        yield return new WaitForSeconds( 1.0f );
        yield return null;

        TakePicture();

        // Touch input is unblocked and the buttons come back only once all captures are done.
        m_TouchBlocker.gameObject.SetActive( false );

        m_IsTakingScreenShot = false;
    }
}
