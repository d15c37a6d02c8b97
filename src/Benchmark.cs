/*
 * Picks a graphics quality tier for the device and then moves on to the splash screen. When no MID
 * or HIGH tier is stored, Update times how many manual camera renders of a material-covered quad
 * fit in one second. It maps that count to a tier and saves it under "ANDROID_QUALITY".
 * WaitAndStart then applies the stored tier as a named Unity quality level and triggers the flow
 * action.
 */
using TelraTia.Settings.Configurations;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Benchmark : View
{
    public enum BenchmarkQuality
    {
        LOW = 0,
        MID = 1,
        HIGH = 2
    }

    public Material m_Material;
    [SerializeField] private Camera m_Camera;
    [SerializeField] private GameObject m_Quad;

    private const int LOW_END_BENCHMARK = 650;
    private const int MID_END_BENCHMARK = 1000;
    /// <summary>
    /// 10,000,000 ticks of 100 ns each make one second, the length of the render loop.
    /// </summary>
    private const long SECOND = 10000000;
    private const String NEXT_VIEW = "Scenes/Flow/Menus/Splash";

    private int Score;
    /// <summary>
    /// Static, so once set it stays set for later instances of this view in the same process.
    /// </summary>
    private static bool m_IsDone = false;

    #region Cycle

    protected override void
    Start()
    {
        base.Start();

        m_Quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
        m_Quad.transform.position = Vector3.zero;
        m_Quad.GetComponent<MeshRenderer>().material = m_Material;

        // A stored 0 reads the same as no stored value, so LOW devices run the benchmark again.
        int qualityValue = UserPreferences.Load<int>("ANDROID_QUALITY", 0);
        if(qualityValue > 0)
        {
            m_IsDone = true;
            Score = 0;
            StartCoroutine(WaitAndStart());
        }
    }

    private void
    Update()
    {
        if (!m_IsDone)
        {
            m_IsDone = true;
            Score = 0;

            m_Camera.enabled = true;

            long t1 = DateTime.Now.Ticks;
            // Blocks the main thread for the whole second. For example, 700 renders gives MID.
            while (DateTime.Now.Ticks - t1 < SECOND)
            {
                m_Camera.Render();
                Score++;
            }

            m_Camera.enabled = false;

            UserPreferences.Save("ANDROID_QUALITY", GetBenchmarkResult());
            StartCoroutine(WaitAndStart());
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Upper bounds are exclusive: below 650 gives 0, 650 to 999 gives 1, and 1000 or more gives 2.
    /// </summary>
    private int GetBenchmarkResult()
    {
        if (Score < LOW_END_BENCHMARK)
        {
            return 0;
        }
        else if (Score < MID_END_BENCHMARK)
        {
            return 1;
        }
        return 2;
    }

    #endregion

    #region Coroutines

    private IEnumerator
    WaitAndStart()
    {
        Destroy(m_Quad);

        while (FlowManager.Instance.IsBusy)
        {
            yield return null;
        }

        int qualityValue = UserPreferences.Load<int>("ANDROID_QUALITY", 0);
        BenchmarkQuality quality = (BenchmarkQuality)qualityValue;

        if (quality == BenchmarkQuality.LOW)
        {
            QualitySettings.SetQualityLevel(GetQualityLevelIndex("Simple"));
        }
        else if (quality == BenchmarkQuality.MID)
        {
            QualitySettings.SetQualityLevel(GetQualityLevelIndex("Good"));
        }
        else
        {
            QualitySettings.SetQualityLevel(GetQualityLevelIndex("Beautiful"));
        }
        FlowManager.Instance.TriggerAction("GO_TO_SPLASH", null, null, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Falls back to index 0 when no quality level has that name.
    /// </summary>
    private int GetQualityLevelIndex(string name)
    {
        for(int i = 0; i < QualitySettings.names.Length; ++i)
        {
            if (QualitySettings.names[i] == name)
            {
                return i;
            }
        }
        return 0;
    }

    #endregion
}
