/*
 * Fills the Tiles tab's scroll table with tile-set separators and one widget per tile JSON file,
 * with every step queued as a ContentManager buffered process. The outer process reads the tagged
 * file list, then queues one process per separator and one per file. Each file process loads the
 * JSON, then the tile's asset bundle and material, and then builds a widget. The widget for the
 * last file index calls parentTray.FinishInitialization. listItems is then used for selection
 * lookups, and ClearListItems destroys all widgets and separators before a reload and when the
 * module is pooled.
 */
using Localize;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Map Builder tray module that slides on / off
/// </summary>
public class MapBuilderTilesTabModuleV7 : MapBuilderTabModuleV7
{
    private static readonly string prefabName = "UIPrefabs/MapBuilderTilesTabModuleV7";
    
    [SerializeField]
    private GameObject listItemPrefab;

    [SerializeField]
    private GameObject listSorterPrefab;

    [SerializeField]
    private UIScrollView scrollView;

    [SerializeField]
    private UITable scrollTable;

    [SerializeField]
    private Transform scrollRoot;

    /// <summary>
    /// These lists own the instantiated separator and tile objects; ClearListItems destroys them.
    /// </summary>
    private List<MapBuilderListSorterWidgetV7> separators = new List<MapBuilderListSorterWidgetV7>();
    private List<MapBuilderTileWidgetV7> listItems = new List<MapBuilderTileWidgetV7>();

    public static MapBuilderTilesTabModuleV7 CreateMe(MapBuilderOptionsTrayV7 parentTray)
    {
        // parentTray must be set before the tab is opened, because SetOnscreen and TweenFinished
        // call into it.
        MapBuilderTilesTabModuleV7 module = GetModuleByType<MapBuilderTilesTabModuleV7>(prefabName);

        module.parentTray = parentTray;

        return module;
    }

    public void SetData()
    {
        GetTileData();
    }

    private void GetTileData()
    {
        // Removing the old widgets first keeps a second SetData call from duplicating the list.
        ClearListItems();

        //Create the separators and the content in the contentmanager request buffer
        LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
        () =>
        {
            // This runs when the outer buffered process executes, not when GetTileData is called,
            // so the file list is read at that point.
            string[] allTileFiles = LazySingletonBehavior<ContentManager>.Instance.GetAllJSONDataFilesWithTag("Tiles").ToArray();
            // Integer division gives one separator per 12 files and drops the remainder. For
            // example, 30 files give 2 separators.
            int numSeparators = allTileFiles.Length / 12;
            for(int i = 0; i < numSeparators; ++i)
            {
                LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                () =>
                {
                    ContentManager.BufferedProcess currentProcessj = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                    // The loop index arrives through args[0] of the current process instead of a
                    // captured loop variable.
                    int separatorNumberj = (int)currentProcessj.args[0];

                    int currentSetNumberj = separatorNumberj + 1;
                    // Example: separator 1 gives the label "Tile Set 2" and the name "Tile 007-0",
                    // since 1*6+1 = 7, padded to three digits by D3.
                    separatorNumberj = (separatorNumberj * 6) + 1;

                    GameObject newObjj = Instantiate(listSorterPrefab) as GameObject;
                    newObjj.name = string.Format("Tile {0}-0", separatorNumberj.ToString("D3"));
                    newObjj.transform.parent = scrollTable.transform;
                    newObjj.transform.localPosition = Vector3.zero;
                    newObjj.transform.localScale = Vector3.one;

                    MapBuilderListSorterWidgetV7 separator = newObjj.GetComponent<MapBuilderListSorterWidgetV7>();
                    separators.Add(separator);
                    separator.SetData(Strings.T("Tile Set {0}", currentSetNumberj), string.Empty);

                    scrollTable.repositionNow = true;

                    // Marks this queued step done with the ContentManager; each queued step in
                    // this method ends with such a call.
                    LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                }, i );
            }

            for (int j = 0; j < allTileFiles.Length; ++j)
            {
                string file = allTileFiles[j];

                LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                () =>
                {
                    ContentManager.BufferedProcess currentProcessq = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                    // args come in the order passed after the lambda: file path, index, then total
                    // file count.
                    string fileq = (string)currentProcessq.args[0];
                    int currentCountq = (int)currentProcessq.args[1];
                    int fileLengthq = (int)currentProcessq.args[2];

                    LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(fileq, (string fileURL, byte[] bytes) =>
                    {
                        // The bytes are decoded as UTF-8, parsed by fastJSON into a Hashtable, and
                        // turned into a TileReference.
                        GolemArcana.TileReference tileRef = JSONInterpreter_Structs.InterpretTileReference((Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes)));

                        // The bundle key is "setName_setID" in lower case, which
                        // GetAssetBundleByName maps to the bundle to load.
                        string setName = string.Format("{0}_{1}", tileRef.setName, tileRef.setID).ToLowerInvariant();
                        setName = LazySingletonBehavior<ContentManager>.Instance.GetAssetBundleByName(setName);
                        LazySingletonBehavior<ContentManager>.Instance.LoadAssetbundleAsync(setName, (string bundleUrl, AssetBundle bundle) =>
                        {
                            Material mat = ContentManager.LoadTileMaterial(tileRef, bundle);
                            // A missing material is only logged; the widget is still built and
                            // given the null material.
                            if (mat == null)
                            {
                                UIModule.log.Error("Couldnt load material for Tile " + fileq);
                            }

                            GameObject newObj = Instantiate(listItemPrefab) as GameObject;

                            // Convert.ToInt32 throws if the id is not numeric. With id "7" and
                            // setID "2", the name is "Tile 007-2".
                            int tileId = Convert.ToInt32(tileRef.id);
                            newObj.name = string.Format("Tile {0}-{1}", tileId.ToString("D3"), tileRef.setID);
                            newObj.transform.parent = scrollTable.transform;
                            newObj.transform.localPosition = Vector3.zero;
                            newObj.transform.localScale = Vector3.one;
                            scrollTable.repositionNow = true;

                            MapBuilderTileWidgetV7 tileWidget = newObj.GetComponent<MapBuilderTileWidgetV7>();
                            listItems.Add(tileWidget);
                            tileWidget.SetData(this, tileRef, mat);
                            scrollTable.repositionNow = true;

                            // This compares the queued index with the total, not a count of loads
                            // that have completed.
                            if (currentCountq == fileLengthq - 1)
                            {
                                parentTray.FinishInitialization();
                            }

                            LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                        }, true);


                        LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                    }, null, true);
                }
                , file, j, allTileFiles.Length);
            }

            // Ends the outer process once every inner process is queued; those run afterwards.
            LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
        }, null);

        scrollTable.repositionNow = true;

        // Any later reposition of the table snaps the scroll view back to its start.
        scrollTable.onReposition = delegate
        {
            scrollView.ResetPosition();
        };

        scrollView.ResetPosition();
    }

    public void DeselectAllTileWidgets()
    {
        for (int i = 0; i < listItems.Count; ++i)
        {
            MapBuilderTileWidgetV7 widget = listItems[i];
            widget.SetSelectedState(false);
        }
    }

    public void DeselectTile(GolemArcana.TileInstance tileInst)
    {
        for (int i = 0; i < listItems.Count; ++i)
        {
            MapBuilderTileWidgetV7 widget = listItems[i];
            // The match is exact and case-sensitive, and only the first matching widget is
            // deselected.
            if (widget.tileID == tileInst.tileName)
            {
                widget.SetSelectedState(false);
                break;
            }
        }
    }

    public MapBuilderTileWidgetV7 GetTileWidget(string tileId)
    {
        for (int i = 0; i < listItems.Count; ++i)
        {
            MapBuilderTileWidgetV7 widget = listItems[i];
            // Only the widget's id is lowercased, so tileId must already be lower case. For
            // example, a widget "Tile_A" matches "tile_a" but not "Tile_A".
            var lowWidgetId = widget.tileID.ToLower();
            if (lowWidgetId == tileId)
            {
                return widget;
            }
        }

        UIModule.log.Error("Tried to get tile ID " + tileId + " but it wasn't found!");
        // Callers get null after the error is logged.
        return null;
    }

    private void ClearListItems()
    {
        for (int i = 0; i < listItems.Count; ++i)
        {
            GameObject itemObj = listItems[i].gameObject;
            itemObj.SetActive(false);
            // Unity defers Destroy to the end of the frame, so the item is hidden and detached now
            // to take it out of the table at once.
            itemObj.transform.parent = null;
            Destroy(itemObj);
        }

        listItems.Clear();

        for (int i = 0; i < separators.Count; ++i)
        {
            GameObject itemObj = separators[i].gameObject;
            itemObj.SetActive(false);
            itemObj.transform.parent = null;
            Destroy(itemObj);
        }

        separators.Clear();
    }

    protected override void OnPooled()
    {
        // Widgets and separators are destroyed before the module goes back to the pool.
        ClearListItems();
        base.OnPooled();
    }
}
