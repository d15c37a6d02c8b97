/*
 * Only driver trains are moved. A driver outside the ACTION state moves by the given speed. In
 * ACTION it keeps its last correct speed, but only while the given speed is non-zero; with zero it
 * is not moved in this call.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpeedController : MonoBehaviour
{
    public void MoveDrivers(List<BasicTrain> m_Trains, float currentSpeed)
    {
        for (int i = 0; i < m_Trains.Count; ++i)
        {
            // Drive that motherfucker!
            if (m_Trains[i].IsDriver)
            {
                if (m_Trains[i].CurrentState != BasicTrain.eTrainState.ACTION)
                {
                    m_Trains[i].MoveBy(currentSpeed);
                }
                else if (currentSpeed != 0f)
                {
                    m_Trains[i].MoveWithLastCorrectSpeed();
                }
            }
        }
    }
}
