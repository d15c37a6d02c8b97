/*
 * Fades in a localized title made of a logo sprite and text meshes, then reports when it has been
 * shown. Initialize attaches handlers to three timers that Update ticks every frame. FadeIn zeroes
 * the alphas, activates the logo and starts the coloration timer, whose updates raise the alpha
 * through UpdateTextColor. When that timer finishes, OnFadeInDone starts the show-logo timer, and
 * its completion runs the callback given to Initialize.
 */
using UnityEngine;

public class LocalizedAppTitle : MonoBehaviour
{
    private const string DEFAULT_TITLE_PREFAB_LOCATION = "Prefabs/LocalizedTitles/LocalizedAppTitle_Default";
    private const string IT_TITLE_PREFAB_LOCATION = "Prefabs/LocalizedTitles/LocalizedAppTitle_IT";
    private const string RU_TITLE_PREFAB_LOCATION = "Prefabs/LocalizedTitles/LocalizedAppTitle_RU";

    // Serialized Variables
    [SerializeField]
    protected BudgeSprite m_TitleLogo;
    [SerializeField]
    protected TextMesh m_UpperText;
    [SerializeField]
    protected TextMesh m_LowerText;
    [SerializeField]
    protected BudgeSprite m_LowerTextRU;

    // Other Variables
    protected Timer m_TextColorationTimer = new Timer(2.0f);
    protected Timer m_FadeOutTimer = new Timer(1.5f);
    protected Timer m_ShowLogoTimer = new Timer(1.0f);


    protected void Update()
    {
        m_TextColorationTimer.Update();
        m_FadeOutTimer.Update();
        m_ShowLogoTimer.Update();
    }


    /// <summary>
    /// Must run before FadeIn so the coloration timer already has its update and done handlers; the
    /// fade-out timer gets only an update handler.
    /// </summary>
    public void Initialize(Timer.OnDone OnTitleShown)
    {
        m_TextColorationTimer.m_OnUpdate = UpdateTextColor;
        m_TextColorationTimer.m_OnDone = OnFadeInDone;
        m_TextColorationTimer.IsHandlingPauseManager = true;

        m_ShowLogoTimer.m_OnDone = OnTitleShown;
        m_ShowLogoTimer.IsHandlingPauseManager = true;

        m_FadeOutTimer.m_OnUpdate = UpdateTextColor;
        m_FadeOutTimer.IsHandlingPauseManager = true;
    }


    public void Show()
    {
        m_TitleLogo.gameObject.SetActive(true);
    }

    /// <summary>
    /// The logo, the upper text and, if present, the lower text start fully transparent, so the
    /// title is invisible at the moment it is activated.
    /// </summary>
    public void FadeIn()
    {
        Color textColor = m_TitleLogo.color;
        textColor.a = 0.0f;
        m_TitleLogo.color = textColor;

        if(m_LowerText != null)
        {
            textColor = m_LowerText.color;
            textColor.a = 0.0f;
            m_LowerText.color = textColor;
        }

        textColor = m_UpperText.color;
        textColor.a = 0.0f;
        m_UpperText.color = textColor;

        Show();
        m_TextColorationTimer.Start();
    }

    /// <summary>
    /// Only the z of the logo's world position is replaced; x and y are kept.
    /// </summary>
    public void SetDepth(float depth)
    {
        Vector3 titleLogoPosition = m_TitleLogo.transform.position;
        titleLogoPosition.z = depth;
        m_TitleLogo.transform.position = titleLogoPosition;
    }

    public void Hide()
    {
        m_TitleLogo.gameObject.SetActive(false);
    }


    /// <summary>
    /// The match is exact and case-sensitive, so any code other than IT or RU, such as lowercase
    /// it, gets the default prefab path.
    /// </summary>
    public static string GetTitlePrefabLocation()
    {
        if (LocalizationManager.Instance.Language == "IT")
        {
            return IT_TITLE_PREFAB_LOCATION;
        }

        if (LocalizationManager.Instance.Language == "RU")
        {
            return RU_TITLE_PREFAB_LOCATION;
        }

        return DEFAULT_TITLE_PREFAB_LOCATION;
    }


    // ---------- Private and Protected Methods ----------

    protected void UpdateTextColor()
    {
        // Every element shares one alpha, taken from the coloration timer's Ratio.
        float textAlpha = m_TextColorationTimer.Ratio;

        Color newColor = m_TitleLogo.color;
        newColor.a = textAlpha;
        m_TitleLogo.color = newColor;

        newColor = m_UpperText.color;
        newColor.a = textAlpha;
        m_UpperText.color = newColor;

        // The two lower text variants are exclusive here: m_LowerTextRU fades only when
        // m_LowerText is unassigned.
        if (m_LowerText != null)
        {
            newColor = m_LowerText.color;
            newColor.a = textAlpha;
            m_LowerText.color = newColor;
        }
        else if (m_LowerTextRU != null)
        {
            newColor = m_LowerTextRU.color;
            newColor.a = textAlpha;
            m_LowerTextRU.color = newColor;
        }
    }


    protected void OnFadeInDone()
    {
        m_ShowLogoTimer.Start();
    }
}
