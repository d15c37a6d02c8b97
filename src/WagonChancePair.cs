/*
 * A serializable pairing of a wagon id with a float value, adding nothing to its base class.
 */
using UnityEngine;
using Utilities;


[System.Serializable]
public class WagonChancePair : SerializableKeyValuePair<GameEnums.eWagonId, float>
{
#region Constructor

    public WagonChancePair() : base()
    {

    }

#endregion Constructor

}
