using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static Global;

/**
 * @brief Class that handles the showcasing of toys and other non-train collectible
 */
public class CollectionToyShowcase : CollectionObjectShowcase
{
    /// <summary>
    /// Per-item transform overrides, keyed by the item's ObjectID, applied after auto-fitting.
    /// </summary>
    private static readonly Dictionary<string, CollectionShowcase.AnchorData> ExceptionAnchorData = new Dictionary<string, CollectionShowcase.AnchorData>()
    {
        { "RockFormation2", new CollectionShowcase.AnchorData("RockFormation2", new Vector3(0, 229, 0)) },
        { "CargoShip", new CollectionShowcase.AnchorData("CargoShip", new Vector3(0, 160, 0), new Vector3(6, 115, 350)) },
        { "TitanicShip", new CollectionShowcase.AnchorData("TitanicShip", new Vector3(0, 207, 0), new Vector3(10, 135, 350), new Vector3(300, 300, 300)) }
    };

    private GridObject m_SpawnedToy;

    /**Base methods
     * \{ */

    /**Override the translation coroutine that handles the panning of the 3D object on the platform
     */
    protected override IEnumerator Showcase(GameObject spawnedObject)
    {
        // Models may load asynchronously; fitting runs either now or when ItemLoaded fires.
        ResourceAssetLoader.AutoLoader loader = spawnedObject.GetComponentInChildren<ResourceAssetLoader.AutoLoader>(true);
         
        if(loader != null)
        {
            if (loader.GeneratedGameObject != null)
            {
                OnAutoLoaderItemLoaded(loader.GeneratedGameObject);
            }
            else
            {
                // The handler is never removed, so the loader keeps this showcase referenced until
                // it is destroyed.
                loader.ItemLoaded += OnAutoLoaderItemLoaded;
            }
        }
         
        yield return base.Showcase(spawnedObject);
    }
    /**\} */

    public void SetupToyShowCase(string toyId)
    {
        m_SpawnedToy = BuilderItemLoader.LoadGridObject(toyId, Global.TrayItemData.TRAY_ITEM_PATHS[GameEnums.eGridObjectType.TOY].PrefabFolderPath);
        GenericFunctions.SetLayerRecursively(m_SpawnedToy.gameObject, LayerMask.NameToLayer("UI"));
    }

    public void ShowcaseToy(string toyId, bool isPreloaded = false, bool isPayoff = false)
    {
        if (WinnableObjectManager.Instance.AssetToExceptions.ContainsKey(toyId))
        {
            // Items with variants are swapped for a randomly picked one; Random.Range's upper
            // bound is exclusive, so every index is valid.
            toyId = WinnableObjectManager.Instance.AssetToExceptions[toyId][Random.Range(0,WinnableObjectManager.Instance.AssetToExceptions[toyId].Count)];
        }
        
        //if preloaded is true spawnedToy is gameObject else spawn gameObject
        if (!isPreloaded)
        {
            SetupToyShowCase(toyId);
        }

        TouchManager.Instance.IsHandlingTouches = false;

        if(!isPayoff)
        {
            PlayShowcaseVO(toyId);
        }
       

        m_SpawnedToy.transform.SetParent(transform);
        // Placed far off to the side; OnAutoLoaderItemLoaded later moves it into view.
        m_SpawnedToy.transform.localPosition = Vector3.right * 15000.0f;
        m_SpawnedToy.transform.localScale = Vector3.one * 500;
        // Rock formations are tilted 45 degrees instead of 15, and they also skip auto-fitting
        // later.
        if (m_SpawnedToy.name.Contains("RockFormation"))
        {
            m_SpawnedToy.transform.eulerAngles = Vector3.left * 45.0f;
        }
        else
        {
            m_SpawnedToy.transform.eulerAngles = Vector3.left * 15.0f;
        }
        PlayParticleSystem();

        m_ShowcaseCoroutine = StartCoroutine(Showcase(m_SpawnedToy.gameObject));
    }

    #region methods
    protected override void RotateShowcasedObject(float eulerUpAngle)
    {
        base.RotateShowcasedObject(eulerUpAngle);
        if (m_SpawnedToy != null)
        {
            // Rotating in world space keeps the spin around the vertical axis despite the initial
            // tilt.
            m_SpawnedToy.transform.Rotate(Vector3.up * eulerUpAngle, Space.World);
        }
    }

    /**Change the visual aid to the player depending on whether the toy has just spawned or
       destroyed
     */
    protected override void DestroySpawnedObject()
    {
        if (m_SpawnedToy != null)
        {
            Destroy(m_SpawnedToy.gameObject);
            m_SpawnedToy = null;
        }

        base.DestroySpawnedObject();
    }

    /**Apply wanted customer values on the specified transform
      * @param toyTransform transform of the toy to apply to
      * @param anchorData data customisable settings to use
      */
    private static void ApplyAnchorData(Transform toyTransform, CollectionShowcase.AnchorData anchorData)
    {
        if (anchorData != null
            && toyTransform != null)
        {
            if(anchorData.HasCustomPosition)
            {
                toyTransform.localPosition = anchorData.LocalPosition;
            }
            if(anchorData.HasCustomRotation)
            {
                toyTransform.localEulerAngles = anchorData.LocalEulerAngle;
            }
            if(anchorData.HasCustomScale)
            {
                toyTransform.localScale = anchorData.LocalScale;
            }
        }
    }

    /**Combine into one the bounding box of all the renderers passed
      * @param renderers all renderer to create a combined bounding box from
      * @return the combined bounding box
      */
    private static Bounds GetCombinedBounds(IList<Renderer> renderers)
    {
        // The combined box starts from the first renderer's bounds, so it covers only the
        // renderers.
        Bounds bounds = new Bounds();
        bool hasBounds = false;
        if (renderers != null)
        {
            for (int r = 0; r < renderers.Count; r++)
            {
                Renderer renderer = renderers[r];
                if (renderer != null)
                {
                    if (!hasBounds)
                    {
                        bounds = renderer.bounds;
                        hasBounds = true;
                    }
                    else
                    {
                        bounds.Encapsulate(renderer.bounds);
                    }
                }
            }
        }

        return bounds;
    }

    /**Get the custom anchor data based on the object's ID if any
      * @param exceptions dictionary of customer parameter for this showcase
      * @param objectID ID of object to find the anchor data of
      * @return anchor data in all customed settings
      */
    private static CollectionShowcase.AnchorData GetAnchorData(IDictionary<string, CollectionShowcase.AnchorData> exceptions, string objectID)
    {
        CollectionShowcase.AnchorData anchorData = null;

        if (exceptions.ContainsKey(objectID))
        {
            anchorData = exceptions[objectID];
        }

        return anchorData;
    }

    /**Get the median dimension depending on volume
      * @param bounds bounds to get the median volume
      * @return the median volume dimension
      */
    private static float GetMedianDimension(Bounds bounds)
    {
        // Returns the middle of the three sizes. When two sizes tie with the max or min, no
        // candidate qualifies and the result is 0. Example: (2, 5, 9) gives 5, while (5, 5, 9)
        // gives 0.
        Vector3 dimensions = bounds.size;
        float maxDim = Mathf.Max(dimensions.x, dimensions.y, dimensions.z);
        float minDim = Mathf.Min(dimensions.x, dimensions.y, dimensions.z);

        float medDim = 0.0f;
        for (int d = 0; d < 3; d++)
        {
            float candidate = dimensions[d];
            if (candidate != maxDim
                && candidate != minDim)
            {
                medDim = candidate;
            }
        }

        return medDim;
    }
    #endregion

    private void OnAutoLoaderItemLoaded(GameObject item)
    {
        if (item == null)
        {
            Debug.LogError("Item is null.");
            return;
        }

        var toyGridObj = item.GetComponentInParent<ToyGridObject>();
        if (toyGridObj != null)
        {
            var gameObject = toyGridObj.gameObject;
            var gridObjTransform = gameObject.transform;

            var name = gameObject.name;
            if (!name.Contains("RockFormation") && !name.Contains("Dolphin"))
            {
                var renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
                var bounds = GetCombinedBounds(renderers);
                var medianVolumeDimension = GetMedianDimension(bounds);
                // Lowers the object by half its height so it sits centred around the showcase
                // origin.
                var finalPosition = new Vector3(0, -bounds.extents.y, gridObjTransform.position.z);
                var finalScale = gridObjTransform.localScale;

                //Adjust the final position and the scale of the spawn gridobject
                //to make it appear the same size and height on every resolution on every device
                if (medianVolumeDimension > 600.0f
                    && medianVolumeDimension < 900.0f)
                {
                    finalScale *= 0.7f;
                    finalPosition.y *= 0.6f;
                }
                else if (medianVolumeDimension > 900.0f
                         && medianVolumeDimension < 1100.0f)
                {
                    finalScale *= 0.5f;
                    finalPosition.y *= 0.45f;
                }
                else if (medianVolumeDimension > 1100.0f)
                {
                    finalScale *= 0.3f;
                    finalPosition.y *= 0.275f;
                }
                else
                {
                    finalPosition.z = transform.position.z;
                }

                gridObjTransform.localScale = finalScale;
                gridObjTransform.position = finalPosition;
            }
            else
            {
                gridObjTransform.position = Vector3.forward * transform.position.z;
            }

            // Uses m_SpawnedToy rather than the loaded item, so this assumes the loaded item
            // belongs to the current toy.
            var anchorData = GetAnchorData(ExceptionAnchorData, m_SpawnedToy.ObjectID);
            ApplyAnchorData(gridObjTransform, anchorData);
        }
    }
}
