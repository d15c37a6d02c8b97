/*
 * Turns notifications from a scroll list and its item containers into four hooks for subclasses:
 * item selected, item snapped, item released after a touch, and scrolling finished.
 * StartOpeningSequence must run first, since it registers this object as observer; nothing reaches
 * OnNotify before that.
 */
using UnityEngine;

namespace TelraTia.StoreFront
{
    /// <summary>
    /// Follows the store's list of packs and hands its moves to the hooks below.
    /// </summary>
    public class StoreItemManager : SubjectObserver
    {
        [SerializeField]
        protected ScrollItemController m_ScrollItemController;

        /// <summary>
        /// Starts following the list and its item containers; with needToRefresh the current item
        /// counts as newly selected.
        /// </summary>
        public void
        StartOpeningSequence(bool needToRefresh)
        {
            // With no scroll controller nothing is registered and no hook ever fires.
            if (m_ScrollItemController == null)
            {
                return;
            }
            m_ScrollItemController.RegisterObserver(this);
            foreach (GameObject container in m_ScrollItemController.ItemContainers)
            {
                // Every container object must carry an ItemContainer, or GetComponent gives null
                // here and registering throws.
                container.GetComponent<ItemContainer>().RegisterObserver(this);
            }
            if (needToRefresh)
            {
                OnScrollSelectItem(m_ScrollItemController.GetSelectedComponent());
            }
        }

        public override void
        OnNotify(ISubject aSubject, object aArgs)
        {
            base.OnNotify(aSubject, aArgs);
            // A container's touch end is checked before the scroll states; other touch states are
            // ignored.
            if (aSubject is ItemContainer && aArgs is ItemContainer.TouchStates && (ItemContainer.TouchStates)aArgs == ItemContainer.TouchStates.TouchEnd)
            {
                OnItemTouchDrop((ItemContainer)aSubject);
            }
            else if (aArgs is BaseItemController.eNotifyState)
            {
                // The select and snap hooks are given the controller's currently selected item,
                // not anything carried in aArgs; other states fall through unhandled.
                switch ((BaseItemController.eNotifyState)aArgs)
                {
                    case BaseItemController.eNotifyState.ITEM_SELECTED:
                        OnScrollSelectItem(m_ScrollItemController.GetSelectedComponent());
                        break;
                    case BaseItemController.eNotifyState.ITEM_SNAPPED:
                        OnItemSnap(m_ScrollItemController.GetSelectedComponent());
                        break;
                    case BaseItemController.eNotifyState.SCROLL_FINISHED:
                        OnScrollFinished();
                        break;
                }
            }
        }

        protected virtual void
        OnScrollSelectItem(ScrollDataItem dataItem)
        {
        }

        protected virtual void
        OnItemSnap(ScrollDataItem dataItem)
        {
        }

        protected virtual void
        OnItemTouchDrop(ItemContainer itemContainer)
        {
        }

        protected virtual void
        OnScrollFinished()
        {
        }
    }
}
