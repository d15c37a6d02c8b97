// Stands in for the parental-gate library's view (outside code; src/FimpTypesExtern.cs mirrors its
// keys and results). It is in src because it is a View of the game's flow.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.AgeGates
{
    /// <summary>
    /// The age gate popup: a sum an adult reads (a question shown as text) and number buttons to tap.
    /// Its parameters hold the callback to run once passed ("PARAMETER") and where it was asked
    /// ("LOCATION"). A tap closes it through the flow: the right number "SUCCESS" (PASSED), a wrong
    /// one "CLOSE" (FAILED), the close button "CLOSE" (CANCELLED), with the result under "RESULT" and
    /// the action under "ACTION" for the view that gets the focus back.
    /// </summary>
    public class AgeGateView : View
    {
        public const string PARAMETER_KEY = "PARAMETER";
        public const string RESULT_KEY = "RESULT";
        public const string ACTION_KEY = "ACTION";
        public const string SUCCESS_ACTION = "SUCCESS";
        public const string CLOSE_ACTION = "CLOSE";

        /// <summary>
        /// Side of a button, in pixels.
        /// </summary>
        protected const float BUTTON_SIZE = 120f;

        protected List<UIButton> m_NumberButtons = new List<UIButton>();
        protected UIButton m_CloseButton;
        protected int m_Answer;

        /// <summary>
        /// The question and its buttons are made here, in front of the interface camera: the
        /// question above, four numbers in a row (the answer among them), the close button in
        /// the top right corner.
        /// </summary>
        public override void
        OnViewLoaded(Dictionary<string, object> parameters)
        {
            base.OnViewLoaded(parameters);
            int first = UnityEngine.Random.Range(3, 10);
            int second = UnityEngine.Random.Range(3, 10);
            m_Answer = first * second;
            List<int> numbers = new List<int> { m_Answer - second, m_Answer + 1, m_Answer + first };
            numbers.Insert(UnityEngine.Random.Range(0, numbers.Count + 1), m_Answer);

            CreatePart("Question", first + " x " + second + " = ?", Screen.width / 2f, Screen.height * 0.7f);
            for (int i = 0; i < numbers.Count; i++)
            {
                m_NumberButtons.Add(CreateButton("Number" + i, numbers[i].ToString(), Screen.width * (i + 1) / (numbers.Count + 1f), Screen.height * 0.4f));
            }
            m_CloseButton = CreateButton("Close", "X", Screen.width - BUTTON_SIZE, Screen.height - BUTTON_SIZE);
        }

        public override void
        OnNotify(ISubject aSubject, object aArgs)
        {
            base.OnNotify(aSubject, aArgs);
            UIButton button = aSubject as UIButton;
            if (button == null || !(aArgs is ButtonComponent.ButtonState) || (ButtonComponent.ButtonState)aArgs != ButtonComponent.ButtonState.ButtonFire)
            {
                return;
            }
            if (button == m_CloseButton)
            {
                Close(AgeGate.eResult.CANCELLED);
            }
            else if (m_NumberButtons.Contains(button))
            {
                Close(button.GetComponent<TextMesh>().text == m_Answer.ToString() ? AgeGate.eResult.PASSED : AgeGate.eResult.FAILED);
            }
        }

        protected void
        Close(AgeGate.eResult result)
        {
            bool passed = result == AgeGate.eResult.PASSED;
            Action onPassed = m_Parameters.ContainsKey(PARAMETER_KEY) ? m_Parameters[PARAMETER_KEY] as Action : null;
            string action = passed ? SUCCESS_ACTION : CLOSE_ACTION;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(PARAMETER_KEY, onPassed);
            parameters.Add(RESULT_KEY, result);
            parameters.Add(ACTION_KEY, action);
            FlowManager.Instance.TriggerAction(action, parameters);

            if (passed && onPassed != null)
            {
                onPassed();
            }
        }

        /// <summary>
        /// A button showing the text, touched on its collider at that screen place.
        /// </summary>
        protected UIButton
        CreateButton(string name, string text, float x, float y)
        {
            GameObject part = CreatePart(name, text, x, y);
            Camera camera = CameraManager.Instance.GUICamera;
            float depth = camera.nearClipPlane + 1f;
            float width = Vector3.Distance(camera.ScreenToWorldPoint(new Vector3(x, y, depth)), camera.ScreenToWorldPoint(new Vector3(x + BUTTON_SIZE, y, depth)));
            part.AddComponent<BoxCollider>().size = new Vector3(width, width, 1f);
            UIButton button = part.AddComponent<UIButton>();
            button.RegisterObserver(this);
            return button;
        }

        /// <summary>
        /// A child showing the text at the screen place, just in front of the interface camera.
        /// </summary>
        protected GameObject
        CreatePart(string name, string text, float x, float y)
        {
            Camera camera = CameraManager.Instance.GUICamera;
            GameObject part = new GameObject(name);
            part.transform.SetParent(transform, false);
            part.transform.position = camera.ScreenToWorldPoint(new Vector3(x, y, camera.nearClipPlane + 1f));
            part.transform.rotation = camera.transform.rotation;
            part.AddComponent<TextMesh>().text = text;
            return part;
        }
    }
}
