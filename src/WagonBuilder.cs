using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TelraTia.Extensions;

/// <summary>
/// Responsible for setting up a wagon with what Body asset to use
/// </summary>
public class WagonBuilder : TrainBuilder
{
	#region private static vars/methods
	//Base color data based on what wagon type we have.
	private static readonly Dictionary<string, BaseColors> WAGON_TYPE_TO_COLOR_BASE = new Dictionary<string, BaseColors>
	{
		{GameEnums.eWagonId.SILVER_INGOTS.ToString(), new BaseColors(ColorId.BLUE,ColorId.BLACK,ColorId.BLUE)},
		{GameEnums.eWagonId.GOLD_INGOTS.ToString(), new BaseColors(ColorId.RED,ColorId.BLACK,ColorId.RED)},
		{GameEnums.eWagonId.BLUE_CRYSTAL.ToString(), new BaseColors(ColorId.BLACK,ColorId.BLACK,ColorId.BLACK)},
		{GameEnums.eWagonId.GREEN_CRYSTAL.ToString(), new BaseColors(ColorId.BLACK,ColorId.BLACK,ColorId.BLACK)},
		{GameEnums.eWagonId.ORANGE_CRYSTAL.ToString(), new BaseColors(ColorId.BLACK,ColorId.BLACK,ColorId.BLACK)},
		{GameEnums.eWagonId.PURPLE_CRYSTAL.ToString(), new BaseColors(ColorId.BLACK,ColorId.BLACK,ColorId.BLACK)},
		{GameEnums.eWagonId.RED_CRYSTAL.ToString(), new BaseColors(ColorId.BLACK,ColorId.BLACK,ColorId.BLACK)},
		{GameEnums.eWagonId.ICE_BLOCKS.ToString(), new BaseColors(ColorId.BLACK,ColorId.BLACK,ColorId.BLACK)},
		{GameEnums.eWagonId.MAIL_COACH.ToString(), new BaseColors(ColorId.BLACK,ColorId.BLACK,ColorId.BLACK)},
		{GameEnums.eWagonId.TIMBER_LOGS.ToString(), new BaseColors(ColorId.BLACK,ColorId.BLACK,ColorId.BLACK)},
		{GameEnums.eWagonId.ICE_CREAM.ToString(), new BaseColors(ColorId.BLACK,ColorId.BLACK,ColorId.BLACK)},
        {GameEnums.eWagonId.GIFT_BOX.ToString(), new BaseColors(ColorId.BLACK,ColorId.BLACK,ColorId.BLACK)},
    };

	// Names of part in the prefab with a Steam Engine.
	private const string MID_PART_NAME = "LorvoliaTrainBase_01";
	private const string TOP_PART_NAME = "LorvoliaTrainBase_02";

	#endregion
	
	// The static list of wagon materials that can be used
	protected static List<Material> m_Materials = new List<Material>();

	[SerializeField]
	protected bool InitOnAwake;

	[SerializeField] 
	protected GameEnums.eWagonId m_WagonId;

	private string m_TrainId;
		
	protected override void Awake()
	{
		base.Awake();
		if (InitOnAwake)
		{
			Initialize(m_WagonId.ToString());
		}
	}

	/// <summary>
	/// Initalizes this builder
	/// </summary>
	public override void Initialize(string trainId)
	{
		// Stored so ColorWagon can look it up in WAGON_TYPE_TO_COLOR_BASE; an id that is not a key
		// there makes those lookups throw KeyNotFoundException.
		m_TrainId = trainId;

		// Due to not wanting a different prefab for each type of wagon use all the same and instantiate the proper asset
		m_BodyLoader.LoadAndAssignAssetAsChildren(trainId.EnumToAssetName(), m_BodyAnchor, true, true, true);
		// Renderers are added on top of any already in m_Renderers, so calling this twice lists
		// them twice.
		m_Renderers.AddRange(m_BodyAnchor.GetComponentsInChildren<Renderer>(true));
		SaveInitialRendererLayers();
		SetHighLightLayerStatus(m_RendererSetToHighLightedLayer);
	}

	public override void OnNotify(ISubject aSubject, System.Object aArgs)
	{
		base.OnNotify(aSubject, aArgs);
		// Parts coloured here arrive from the auto loader, so they are added to m_Renderers here
		// as well as in Initialize.
		if (aSubject is ResourceAssetLoader.AutoLoader)
		{
			if (((sNotification)aArgs).Key == "AUTO_LOAD_COMPLETE")
			{
				List<Renderer> bodyParts =
					((ResourceAssetLoader.AutoLoader) aSubject).GetComponentsInChildren<Renderer>().ToList();
				m_Renderers.AddRange(bodyParts);
				ColorWagon(bodyParts);
			}
		}
	}

	/// <summary>
	/// Change the base materials so the wagon looks like a proper train
	/// </summary>
	protected void ColorWagon(List<Renderer> parts)
	{
		// Not reset per part: a part whose name matches none of the checks takes the colour of the
		// part before it, or BLACK if it comes first.
		WagonBuilder.ColorId wagonColor = ColorId.BLACK;
		Material materialToUse = null;

		for (int i = 0; i < parts.Count; i++)
		{
			if (parts[i].name.Contains("Wheel"))
			{
				wagonColor = WAGON_TYPE_TO_COLOR_BASE[m_TrainId].m_Wheels;
			}
			else if (parts[i].name.Contains(MID_PART_NAME))
			{
				wagonColor = WAGON_TYPE_TO_COLOR_BASE[m_TrainId].m_Mid;
			}
			else if (parts[i].name.Contains(TOP_PART_NAME))
			{
				wagonColor = WAGON_TYPE_TO_COLOR_BASE[m_TrainId].m_Top;
			}
				
			//Find if the material is already loaded
			for (int matIndex=0; matIndex<m_Materials.Count; ++matIndex)
			{
				// Materials are matched by asset name, so a material only joins the shared cache
				// under the name its colour maps to.
				if (m_Materials[matIndex].name == wagonColor.ToString().EnumToAssetName())
				{
					materialToUse = m_Materials[matIndex];
					break;
				}
			}

			//Load the material if we don't have it yet
			if(materialToUse == null)
			{
				// A failed load adds null to the cache, and the part is given a null material.
				materialToUse = Resources.Load<Material>("Materials/Wagon/"+wagonColor.ToString().EnumToAssetName());
				m_Materials.Add(materialToUse);
			}

			// sharedMaterial is used so every wagon shares one material per colour instead of each
			// renderer getting its own copy.
			parts[i].sharedMaterial = materialToUse;
			// Cleared so the cache search runs again for the next part's colour.
			materialToUse = null;
		}
	}
		

	#region Inner Classes and enums

	private struct BaseColors
	{
		public ColorId m_Top;
		public ColorId m_Mid;
		public ColorId m_Wheels;

		public BaseColors(ColorId top, ColorId mid, ColorId wheels)
		{
			m_Top = top;
			m_Mid = mid;
			m_Wheels = wheels;
		}
	}

	private enum ColorId
	{
		RED,
		BLUE,
		BLACK,
		GREEN,
		YELLOW,
	}

	#endregion
}
