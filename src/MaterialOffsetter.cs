using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script to create a sliding texture affect
/// </summary>
public class MaterialOffsetter : MonoBehaviour
{
	//============================================================
	// Inspector Fields
	//------------------------------------------------------------
	[SerializeField]
	protected bool m_PlayOnAwake = true;

	/// <summary>
	/// Whether you want to use the sharedMaterial for this Offsetter
	/// </summary>
	[SerializeField]
	protected bool m_UseSharedMaterial = true;

	[SerializeField]
	protected Renderer m_Renderer;

	[SerializeField]
	protected float m_SpeedX = 1.0f;

	[SerializeField]
	protected float m_SpeedY = 1.0f;

	//============================================================
	// Fields
	//------------------------------------------------------------
	protected bool m_IsActive = false;

	/// <summary>
	/// Unique Material id for shared Materials
	/// </summary>
	protected Material m_OriginalSharedMaterial;

	/// <summary>
	/// Used to get the current Material on the Renderer (either sharedMaterial or material
	/// </summary>
	protected Material m_Material;

	/// <summary>
	/// Gives control to a given MaterialOffsetter
	/// </summary>
	protected bool m_Updater;
	/// <summary>
	/// Only the offsetter holding this flag scrolls a shared material, so the offset is advanced
	/// once per frame however many renderers share it.
	/// </summary>
	public bool Updater { get { return m_Updater; } set { m_Updater = value; } }

	//This dictionaries are static to keep the memory persistent for all the materialOffsetters
	protected static Dictionary<Material, Material> m_DuplicatedMaterials = new Dictionary<Material, Material>();
	/// <summary>
	/// Keyed by the renderer's original shared material; every offsetter on that material shares
	/// one duplicate, and the entry is dropped when the last one is destroyed.
	/// </summary>
	protected static Dictionary<Material, List<MaterialOffsetter>> m_SharedMaterialOffsetter = new Dictionary<Material, List<MaterialOffsetter>>();

	protected bool m_IsInitialize = false;

	//============================================================
	// Methods
	//------------------------------------------------------------
	protected virtual void Awake()
	{
		// Awake and OnEnable both guard on m_IsInitialize so the material is duplicated and
		// registered only once.
		if (gameObject.activeSelf && !m_IsInitialize)
		{
			InitMaterielOffsetter();
		}
	}

	protected virtual void OnEnable()
	{
		if (!m_IsInitialize)
		{
			InitMaterielOffsetter();
		}
		else if (m_UseSharedMaterial && !m_Updater)
		{
			m_Updater = !m_SharedMaterialOffsetter[m_OriginalSharedMaterial].Exists(o => o.Updater);
		}
	}

	protected virtual void OnDisable()
	{
		FindUpdater();
	}

	protected virtual void OnDestroy()
	{
		if (m_UseSharedMaterial)
		{
			FindUpdater();

			// Assumes InitMaterielOffsetter ran; an offsetter destroyed without ever being enabled
			// has no entry and this lookup throws.
			m_SharedMaterialOffsetter[m_OriginalSharedMaterial].Remove(this);
			if (m_SharedMaterialOffsetter[m_OriginalSharedMaterial].Count == 0)
			{
				m_SharedMaterialOffsetter.Remove(m_OriginalSharedMaterial);
				m_DuplicatedMaterials.Remove(m_OriginalSharedMaterial);
			}
		}
	}

	protected virtual void Update()
	{
		if (!PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
		{
			return;
		}

		if (m_IsActive && m_Updater)
		{
			// Offsets wrap by one whole unit, which leaves a tiled texture looking the same; with
			// a speed of 0.6 per second, 1.02 becomes 0.02.
			m_Material.mainTextureOffset = new Vector2(m_Material.mainTextureOffset.x + m_SpeedX * Time.deltaTime, m_Material.mainTextureOffset.y + m_SpeedY * Time.deltaTime);

			//Increment when speed > 0
			if (m_SpeedX > 0.0f)
			{
				// Only the direction of travel is checked, so a speed of zero never wraps and
				// changing sign mid-play may leave the offset beyond one.
				if (m_Material.mainTextureOffset.x >= 1.0f)
				{
					m_Material.mainTextureOffset = new Vector2(m_Material.mainTextureOffset.x - 1.0f, m_Material.mainTextureOffset.y);
				}
			}
			//Decrement when speed < 0
			else if (m_SpeedX < 0.0f)
			{
				if (m_Material.mainTextureOffset.x <= -1.0f)
				{
					m_Material.mainTextureOffset = new Vector2(m_Material.mainTextureOffset.x + 1.0f, m_Material.mainTextureOffset.y);
				}
			}

			if (m_SpeedY > 0.0f)
			{
				if (m_Material.mainTextureOffset.y >= 1.0f)
				{
					m_Material.mainTextureOffset = new Vector2(m_Material.mainTextureOffset.x, m_Material.mainTextureOffset.y - 1.0f);
				}
			}
			else if (m_SpeedY < 0.0f)
			{
				if (m_Material.mainTextureOffset.y <= -1.0f)
				{
					m_Material.mainTextureOffset = new Vector2(m_Material.mainTextureOffset.x, m_Material.mainTextureOffset.y + 1.0f);
				}
			}
		}
	}

	public virtual void Play()
	{
		m_IsActive = true;
	}

	public virtual void Stop()
	{
		m_IsActive = false;
	}

	protected virtual void InitMaterielOffsetter()
	{
		m_IsInitialize = true;

		if (m_UseSharedMaterial)
		{
			//Get the current Material Id
			m_OriginalSharedMaterial = m_Renderer.sharedMaterial;

			//The material has already been duplicated, the Renderer has one of them 
			if (m_DuplicatedMaterials.ContainsKey(m_OriginalSharedMaterial))
			{
				//Add the MaterialOffsetter to the Dictionary
				m_SharedMaterialOffsetter[m_OriginalSharedMaterial].Add(this);

				//Assing the Material to the renderer
				m_Renderer.sharedMaterial = m_DuplicatedMaterials[m_OriginalSharedMaterial];
				// True only when this is the sole registered user; later joiners stay idle until
				// FindUpdater hands control over.
				m_Updater = m_SharedMaterialOffsetter[m_OriginalSharedMaterial].Count == 1;	//Set this script the Updater
			}
			//The material has not been duplicated, Create a new Instance
			else
			{
				//Create a new material and Duplicate the original Material
				Material newMaterial = new Material(m_OriginalSharedMaterial);
				m_DuplicatedMaterials.Add(m_OriginalSharedMaterial, newMaterial);

				//Create a new list for the MaterialOffsetter
				List<MaterialOffsetter> offsetters = new List<MaterialOffsetter>();
				offsetters.Add(this);
				m_SharedMaterialOffsetter.Add(m_OriginalSharedMaterial, offsetters);

				//Assing the Material to the renderer
				m_Renderer.sharedMaterial = newMaterial;
				m_Updater = true;  //Set this script the Updater
			}

			m_Material = m_Renderer.sharedMaterial;
		}
		else
		{
			// Copies the renderer's own instance so the offset of this renderer never reaches
			// other objects.
			m_Renderer.material = new Material(m_Renderer.material);
			m_Material = m_Renderer.material;
			m_Updater = true;   //The Material is unshared, set this script the Updater
		}

		if (m_PlayOnAwake)
		{
			m_IsActive = true;
		}
	}

	/// <summary>
	/// Passes the updater flag to the first other registered offsetter; it may still be disabled,
	/// in which case nothing scrolls.
	/// </summary>
	protected virtual void FindUpdater()
	{
		if (m_UseSharedMaterial && m_Updater)
		{
			m_Updater = false;

			// Give the script control to another object sharing the same material
			List<MaterialOffsetter> offsetters = m_SharedMaterialOffsetter[m_OriginalSharedMaterial];
			if (offsetters.Count > 1)
			{
				for (int i = 0; i < offsetters.Count; i++)
				{
					if (offsetters[i] != this && !offsetters[i].Updater)
					{
						offsetters[i].Updater = true;
						break;
					}
				}
			}
		}
	}
}
