/*
 * A popup view that shows a photo texture in a frame and lets the player either save it to the
 * device photo library or close it. OnViewLoaded reads the texture and a completion callback from
 * its parameters, plays a bounce-in animation and subscribes to SharingManager events. Accepting
 * plays a shrink animation, and only then is the save attempted. When disk space is too low, a
 * memory warning is shown instead. Otherwise the save result comes back through the sharing
 * events, which are mapped to an authorization status and then to ProcessPhotoSaved. The callback
 * receives true only after a successful save; closing, failure, or destruction without a result
 * reports false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class PhotoframeView : View
    {
        /// <summary>
        /// Texture that the photoframe should display.
        /// </summary>
        public const string PHOTO_FRAME_TEXTURE_KEY = "PHOTOFRAME_TEXTURE";
        /// <summary>
        /// Callback called after photoframe work is finished.
        /// </summary>
        public const string PHOTOFRAME_CALLBACK_KEY = "PHOTOFRAME_CALLBACK";

        /// <summary>
        /// HasSufficientDiskSpace compares this value against Utils.GetDeviceFreeSpace() with a
        /// strict greater-than, so a free space of exactly 25 counts as insufficient.
        /// </summary>
        private const Int32 MINIMUM_DISK_SPACE_MB = 25;

        #region UI Relevant
        private const string MEMORY_WARNING_BODY_KEY = "MEMORY_WARNING_MESSAGE";
        private const string MEMORY_WARNING_HEADER_KEY = "MEMORY_WARNING_TITLE";
        #endregion

        [SerializeField]
        protected PhotoframeContainer m_PhotoframeContainer;
        [SerializeField]
        protected UIButton m_AcceptButton;
        [SerializeField]
        protected UIButton m_CloseButton;

        protected Action<bool> m_OnPhotoframeFinished;
        protected Texture2D m_PhotoTexture;

        /// <summary>
        /// Set when the memory warning is shown, so that the next focus gain is treated as the
        /// warning being dismissed rather than as the caller's scene finishing.
        /// </summary>
        protected Boolean m_ShowingMemoryWarningPopup = false;

        private Tweener m_PhotoFrameTweener;

        /// <summary>
        /// Stays true until the cancel path or a save result has reported to the callback;
        /// OnDestroy uses it to report false when no outcome was given.
        /// </summary>
        private Boolean m_NeedsCleanup = true;
        
        public override void OnViewLoaded(Dictionary<String, System.Object> parameters) 
        {
            base.OnViewLoaded(parameters);

            //Setup Photo Data.
            if (parameters.ContainsKey(PHOTO_FRAME_TEXTURE_KEY)) 
            {
                // A null texture is accepted here, but SetPhoto is then skipped and the frame
                // keeps its current material.
                m_PhotoTexture = (Texture2D)parameters[PHOTO_FRAME_TEXTURE_KEY];
                if (m_PhotoTexture != null) 
                    m_PhotoframeContainer.SetPhoto(m_PhotoTexture);
            }
            if (parameters.ContainsKey(PHOTOFRAME_CALLBACK_KEY)) 
                m_OnPhotoframeFinished = (Action<bool>)parameters[PHOTOFRAME_CALLBACK_KEY];

            // The buttons are reparented under the container so they scale in and out together
            // with the photo.
            m_AcceptButton.transform.parent = m_PhotoframeContainer.transform;
            m_CloseButton.transform.parent = m_PhotoframeContainer.transform;

            //Pop-in animation.
            AnimateIn();

            //Photos access handling
            SharingManager.Instance.m_SharingResult += ProcessSharingResult;
            // These handlers are removed in OnDestroy, but only while a SharingManager instance
            // still exists.
            SharingManager.Instance.m_OnPhotosAuthorization += ProcessPhotosAuthorization;
        }

        protected void AnimateIn()
        {
            // Any running scale tween is killed first so that two tweens do not drive the same
            // transform at once.
            if( m_PhotoFrameTweener != null )
            {
                m_PhotoFrameTweener.Kill();
                m_PhotoFrameTweener = null;
            }

            // Starting from zero lets the one-second OutBounce tween grow the frame to full size.
            m_PhotoframeContainer.transform.localScale = Vector3.zero;
            m_PhotoFrameTweener = m_PhotoframeContainer.transform.DOScale( Vector3.one , 1.0f ).SetEase( Ease.OutBounce );
        }

        protected void AnimateOut()
        {
            if( m_PhotoFrameTweener != null )
            {
                m_PhotoFrameTweener.Kill();
                m_PhotoFrameTweener = null;
            }

            // The save is attempted only in OnComplete, after the half-second shrink has finished.
            m_PhotoFrameTweener = m_PhotoframeContainer.transform.DOScale( Vector3.zero , 0.5f ).SetEase( Ease.OutCirc ).OnComplete( OnOutAnimationDone );
        }

        protected void OnOutAnimationDone()
        {
            TrySavePhoto();
        }

        #region Overrides
        protected override void Awake() 
        {
            // These button handlers are added in Awake and removed in OnDestroy.
            m_AcceptButton.ButtonFiredResponse += OnPhotoframeAccept;
            m_CloseButton.ButtonFiredResponse += OnPhotoframeCancel;
        }

        protected override void OnDestroy() 
        {
            // Makes sure the caller receives false when the view is destroyed before any outcome
            // has been reported.
            if (m_NeedsCleanup) 
                OnPhotoframeFinish(false);

            m_AcceptButton.ButtonFiredResponse -= OnPhotoframeAccept;
            m_CloseButton.ButtonFiredResponse -= OnPhotoframeCancel;

            m_PhotoTexture = null;
            m_OnPhotoframeFinished = null;

            //Photos access handling
            if( !SharingManager.IsInstanceNull )
            {
                SharingManager.Instance.m_SharingResult -= ProcessSharingResult;
                SharingManager.Instance.m_OnPhotosAuthorization -= ProcessPhotosAuthorization;
            }

            if( m_PhotoFrameTweener != null )
            {
                m_PhotoFrameTweener.Kill();
                m_PhotoFrameTweener = null;
            }

            base.OnDestroy();
        }

        protected void OnPhotoframeAccept() 
        {
            AnimateOut();
        }

        protected void OnPhotoframeCancel() 
        {
            m_NeedsCleanup = false;
            // The close action is triggered before the callback runs.
            FlowManager.Instance.TriggerAction( "CLOSE" , null , null , LoadSceneMode.Additive );
            OnPhotoframeFinish(false);
        }

        protected void OnPhotoframeFinish(bool photoTaken) 
        {
            if (m_OnPhotoframeFinished != null) 
                m_OnPhotoframeFinished(photoTaken);
        }

        protected override void OnFocusGain()
        {
            base.OnFocusGain();

            // A dismissed memory warning is handled as a cancel. Any other return of focus closes
            // this view.
            if (m_ShowingMemoryWarningPopup)
            {
                m_ShowingMemoryWarningPopup = false;

                OnPhotoframeCancel();
            }
            else
            {
                //Callers scene has finished (most probably because of a photo sharing action) - we close ourselves.
                FlowManager.Instance.TriggerAction( "CLOSE" , null , null , LoadSceneMode.Additive );
            }
        }
        #endregion

        #region Photo Handling
        private string ScreenShotName(int width, int height) 
        {
            // The name is built from the current screen resolution and the local time to the
            // second, following the pattern screen_{width}x{height}_yyyy-MM-dd_HH-mm-ss.png.
            return string.Format("screen_{0}x{1}_{2}.png",
                                 Screen.currentResolution.width, Screen.currentResolution.height,
                                 System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        }

        private void TrySavePhoto()
        {
            if (!HasSufficientDiskSpace())
            {
                //save might have failed as the disk might be full - we show a warning to the player
                m_ShowingMemoryWarningPopup = true;
                // No save is attempted on this path; the flag makes the next OnFocusGain cancel
                // the view.
                GenericFunctions.ShowMessageBox(MEMORY_WARNING_HEADER_KEY, MEMORY_WARNING_BODY_KEY, true, true);
            }
            else
            {
                // The result does not come back from this call; it arrives through the
                // SharingManager events subscribed in OnViewLoaded.
                SharingManager.Instance.SaveImageToLibrary(m_PhotoTexture, ScreenShotName(Screen.currentResolution.width, Screen.currentResolution.height));
            }
        }

        private bool HasSufficientDiskSpace() 
        {
            return Utils.GetDeviceFreeSpace() > MINIMUM_DISK_SPACE_MB;
        }

        private void ProcessPhotoSaved(bool isPhotoSaved)
        {
            // Cleared before the callback runs so that OnDestroy does not report false a second
            // time.
            m_NeedsCleanup = false;
            // Success requires both a texture and a true result; a null texture is reported as a
            // failure even if the save was reported.
            if (m_PhotoTexture != null && isPhotoSaved)
            {
                //Popup that the picture was saved.
                GenericFunctions.ShowMessageBox(LocalizationManager.Instance.GetLocalizedString( "PHOTO_CONFIRMATION_TITLE" ) , false , false);

                OnPhotoframeFinish(true);
            }
            else
            {
                //Popup that the picture could not be saved.
                GenericFunctions.ShowMessageBox(LocalizationManager.Instance.GetLocalizedString( "PHOTOS_RESTRICTION_TEXT" ) , false , false);

                OnPhotoframeFinish(false);
            }
        }
        #endregion

        #region Permission handling
        /// <summary>
        /// Processes callback from sharing manager that system dialog operation were finished.
        /// We need to convert to our authorization actions.
        /// </summary>
        /// <param name="sharingResult">Sharing delegate parameters with results indicating if we have authorization or not.</param>
        private void ProcessSharingResult( SharingManager.sSharingDelegate sharingResult )
        {
            // Starts as Denied, so any result other than OK, including errors, is treated as a
            // refused authorization.
            SharingManager.AuthorizationStatus authorizationStatus = SharingManager.AuthorizationStatus.Denied;

            if( sharingResult.result == SharingManager.ResultTypes.OK )
            {
                authorizationStatus = SharingManager.AuthorizationStatus.Authorized;
            }

            ProcessPhotosAuthorization( authorizationStatus );
        }

        /// <summary>
        /// Processes photos status, either we are authorized or not.
        /// </summary>
        /// <param name="authorizationStatus">Status of authorization, if we are authorized or not.</param>
        private void ProcessPhotosAuthorization( SharingManager.AuthorizationStatus authorizationStatus )
        {
            if( authorizationStatus == SharingManager.AuthorizationStatus.Authorized )
            {
                ProcessPhotoSaved( true );
            }
            else
            {
                ProcessPhotoSaved( false );
            }
        }
        #endregion
    }
