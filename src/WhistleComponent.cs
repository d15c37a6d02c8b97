/*
 * Plays an engine's whistle on a "WhistleEvent" notification: a sound looked up by the engine's
 * archetype, plus smoke and note particles from a per-archetype table. The nested dictionary types
 * make those per-archetype tables editable in the inspector. After deserialization each rebuilds
 * its lookup from the serialized pair list and moves a duplicate key onto the first unused
 * archetype.
 */
using UnityEngine;
using static GameEnums;
using System;
using Utilities;


public class WhistleComponent : GridObjectComponent {

    #region Private Declarations

    [SerializeField] protected Engine m_ParentTrain;
    [SerializeField] protected EngineWhistleSmokeParticleSystemDictionary m_ParticleSystems;
    [SerializeField] protected EngineWhistleAudioClipDictionary m_AudioClips;

    #endregion

    private void PlayWhistleBehaviour() {
        // The archetype selects both the sound entry and the particle set.
        var archeType = Global.TrainData.TRAIN_TO_ARCHTYPE[m_ParentTrain.EngineId];

        // Archetypes without a sound entry play no sound but can still show particles.
        if (Global.SFXData.ENGINE_ARCTHE_TYPE_TO_WHISTLE_SFX.ContainsKey(archeType)) {
            AudioManager.Instance.PlaySFX(Global.SFXData.ENGINE_ARCTHE_TYPE_TO_WHISTLE_SFX[archeType], false, 0, 1);
        }

        if (m_ParticleSystems.ContainsKey(archeType)) {
            // A moving engine uses the movement smoke and a stopped one the static smoke. Notes
            // play in both cases, and unassigned systems are skipped.
            if (m_ParentTrain.CurrentSpeed > 0) {
                if (m_ParticleSystems[archeType].MovementParticleSystem != null) {
                    m_ParticleSystems[archeType].MovementParticleSystem.Play();
                }
            } else {
                if (m_ParticleSystems[archeType].StaticParticleSystem != null) {
                    m_ParticleSystems[archeType].StaticParticleSystem.Play();
                }
            }

            if (m_ParticleSystems[archeType].NotesParticleSystem != null) {
                m_ParticleSystems[archeType].NotesParticleSystem.Play();
            }
        }
    }



    #region Abstract Methods Implementation

    public override void OnNotify(ISubject subject, object args) {
        base.OnNotify(subject, args);
        var notif = (sNotification)args;
        // The key is compared with string.Equals, which is ordinal and case-sensitive.
        if (string.Equals(notif.Key, "WhistleEvent")) {
            PlayWhistleBehaviour();
        }
    }
    #endregion

    /// <summary>
    /// Any of the three systems may be left unassigned.
    /// </summary>
    [Serializable]
    public struct sWhistleParticleSystems {

        public ParticleSystem StaticParticleSystem;
        public ParticleSystem MovementParticleSystem;
        public ParticleSystem NotesParticleSystem;

    }

    [Serializable]
    public class EngineWhistleSmokeParticleSystemPair : SerializableKeyValuePair<eEngineArcheType, sWhistleParticleSystems> { }

    [Serializable]
    public class EngineWhistleSmokeParticleSystemDictionary : EditableSerializableDictionary<eEngineArcheType, sWhistleParticleSystems, EngineWhistleSmokeParticleSystemPair> {
        /// <summary>
        /// Rebuilds the lookup from m_KeyValuePairList, with max as the count of archetype names. A
        /// new key is added as is. A repeated key at an index below max is rewritten in the list to
        /// the lowest cast value 0 to max-1 not yet present: keys [0, 0] become [0, 1]. If none is
        /// free, an error is logged. A repeat at index max or beyond is skipped with a warning.
        /// </summary>
        public override void OnAfterDeserialize() {
            Clear();

            var max = Enum.GetNames(typeof(eEngineArcheType)).Length;
            for (int i = 0; i < m_KeyValuePairList.Count; ++i) {
                if (!ContainsKey(m_KeyValuePairList[i].Key)) {
                    Add(m_KeyValuePairList[i].Key, m_KeyValuePairList[i].Value);
                } else if (i < max) {
                    bool newEntryAdded = false;
                    for (int j = 0; j < max; ++j) {
                        if (!ContainsKey((eEngineArcheType)j)) {
                            m_KeyValuePairList[i].Key = (eEngineArcheType)j;
                            Add(m_KeyValuePairList[i].Key, m_KeyValuePairList[i].Value);
                            newEntryAdded = true;
                            break;
                        }
                    }
                    if (!newEntryAdded)
                        Debug.LogError("Could not add " + m_KeyValuePairList[i] + ", entry already exists in " + "DictionaryOfWagonsType.");
                } else {
                    Debug.LogWarning(this.GetType() + " is full. It can only contain " + max + " entries.");
                    continue;
                }
            }
        }
    }

    [Serializable]
    public class EngineWhistleAudioClipPair : SerializableKeyValuePair<eEngineArcheType, AudioClip> { }

    [Serializable]
    public class EngineWhistleAudioClipDictionary : EditableSerializableDictionary<eEngineArcheType, AudioClip, EngineWhistleAudioClipPair> {
        /// <summary>
        /// Same rebuild as the particle table: repeats below index max move to the lowest free
        /// archetype value, and later repeats are skipped with a warning.
        /// </summary>
        public override void OnAfterDeserialize() {
            Clear();

            var max = Enum.GetNames(typeof(eEngineArcheType)).Length;
            for (int i = 0; i < m_KeyValuePairList.Count; ++i) {
                if (!ContainsKey(m_KeyValuePairList[i].Key)) {
                    Add(m_KeyValuePairList[i].Key, m_KeyValuePairList[i].Value);
                } else if (i < max) {
                    bool newEntryAdded = false;
                    for (int j = 0; j < max; ++j) {
                        if (!ContainsKey((eEngineArcheType)j)) {
                            m_KeyValuePairList[i].Key = (eEngineArcheType)j;
                            Add(m_KeyValuePairList[i].Key, m_KeyValuePairList[i].Value);
                            newEntryAdded = true;
                            break;
                        }
                    }
                    if (!newEntryAdded)
                        Debug.LogError("Could not add " + m_KeyValuePairList[i] + ", entry already exists in " + "DictionaryOfWagonsType.");
                } else {
                    Debug.LogWarning(this.GetType() + " is full. It can only contain " + max + " entries.");
                    continue;
                }
            }
        }
    }


}
