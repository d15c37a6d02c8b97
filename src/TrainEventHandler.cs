/*
 * Passes each train event notification to its observers through NotifyObservers.
 */
using UnityEngine;

public class TrainEventHandler : Subject
{
   public void HandleEvent(sNotification notification)
   {
      NotifyObservers(notification);
   }
}
