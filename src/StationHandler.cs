using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What this class does:
///   This will contain the station and handle it connection to the wagon to check if the enxt station is already available or not
///     The wagon that are not assigned to the station yet will be managed by StationManager
///   This will manage all the station that are in the list
/// </summary>
public class StationHandler
{
    /// <summary>
    /// One entry per station; Wagon is null while the station has none.
    /// </summary>
    public class WagonForStation
    {
        public BaseStation Station;
        public Wagon Wagon;

        public WagonForStation(BaseStation station, Wagon wagon)
        {
            Station = station;
            Wagon = wagon;
        }
    }

    protected List<WagonForStation> m_WagonForStationList = new List<WagonForStation>();

    public List<WagonForStation> WagonForStationList { get { return m_WagonForStationList; } }

    public StationHandler()
    {
    }

    ~StationHandler()
    {
        m_WagonForStationList.Clear();
    }

    /// <summary>
    /// Starts the deletion of the wagons of all stations and clears the list, mainly used when cleaning up the track.
    /// </summary>
    public void DestroyWagons()
    {
        foreach (WagonForStation wagon in m_WagonForStationList)
        {
            if (wagon.Station.WagonInstance != null)
            {
                wagon.Station.WagonInstance.GridObject.StartDeletionProcess(true);
            }
        }

        m_WagonForStationList.Clear();
    }

    public void AddStation(BaseStation station)
    {
        if (!m_WagonForStationList.Contains(station))
            m_WagonForStationList.Add(new WagonForStation(station, null));
    }

    /// <summary>
    /// Returns false only when the station already holds a wagon. A new station is added with the
    /// wagon directly.
    /// </summary>
    public bool AddWagon(BaseStation station, Wagon wagon)
    {
        if (!m_WagonForStationList.Contains(station))
        {
            m_WagonForStationList.Add(new WagonForStation(station, wagon));
            // Unlike the other branch, this call has no null check on the craft loader.
            station.StationCraftLoader.ShrinkCraft();
        }
        else
        {
            // check if there is already a wagon assigned to the station, if yes then do not proceed
            for (int i = 0; i < m_WagonForStationList.Count; i++)
            {
                if (m_WagonForStationList[i].Station == station
                    && m_WagonForStationList[i].Wagon != null)
                {
                    return false;
                }
            }

            // Assigns the wagon to every entry of this station, since AddStation blocks duplicates
            // only one call at a time.
            m_WagonForStationList.AddAtStation(station, wagon);
            if (station.StationCraftLoader != null)
            {
                station.StationCraftLoader.ShrinkCraft();
            }
        }

        return true;
    }

    /// <summary>
    /// A listed station without a wagon counts as not having one.
    /// </summary>
    public bool WagonExistsForStation(BaseStation station)
    {
        for (int i = 0; i < m_WagonForStationList.Count; i++)
        {
            if (m_WagonForStationList[i].Station == station
                && m_WagonForStationList[i].Wagon != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removes the wagon with the option to not execute the reset 
    /// when this funciton will be called on objectdeletion when reseting the builder
    /// </summary>
    public void RemoveWagon(Wagon wagon, bool respawn)
    {
        m_WagonForStationList.Remove(wagon, respawn);
    }

    public void RemoveStation(BaseStation station)
    {
        m_WagonForStationList.Remove(station);
    }
}

/// <summary>
/// These overloads run on the pair list; Contains for a station ignores whether a wagon is set.
/// </summary>
public static class sWagonForStationListExtensions
{
    public static bool Contains(this List<StationHandler.WagonForStation> list, Wagon wagon)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Wagon == wagon)
            {
                return true;
            }
        }

        return false;
    }

    public static bool Contains(this List<StationHandler.WagonForStation> list, BaseStation station)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Station == station)
            {
                return true;
            }
        }

        return false;
    }

    public static void AddAtStation(this List<StationHandler.WagonForStation> list, BaseStation station, Wagon wagon)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Station == station)
            {
                list[i].Wagon = wagon;
            }
        }
    }

    public static void Remove(this List<StationHandler.WagonForStation> list, Wagon wagon, bool respawn)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Wagon == wagon)
            {
                list[i].Wagon = null;
                if (list[i].Station != null)
                {
                    // The respawn flag is passed on to the station's craft reset.
                    list[i].Station.ResetCraft(respawn);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Removes only the first matching entry.
    /// </summary>
    public static void Remove(this List<StationHandler.WagonForStation> list, BaseStation station)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Station == station)
            {
                list.RemoveAt(i);
                break;
            }
        }
    }
}
