/*
 * Loads a Vuforia data set by name at runtime and keeps each loaded set in dataSetsLoaded, keyed
 * by name, so activateDataSet, deactivateDataSet and dataSetActive can find it later. LoadDataSet
 * does its work in a coroutine. That coroutine creates and loads the set, replaces an earlier set
 * of the same name, and activates the new one with the tracker stopped and restarted. It then
 * adopts the newly created trackable objects under a given parent and adds handler components to
 * them, plus an augmentation copy for one data set name. Start must run before any of these, since
 * it creates the dictionary.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Vuforia;

public class DynamicDataSetLoader : MonoBehaviour
{
    public GameObject augmentationObject;
    public string dataSetName = "CokeBrands";
    public Text text;

    public Dictionary<string, DataSet> dataSetsLoaded;
    List<GameObject> addedObjects;

    void Start()
    {
        dataSetsLoaded = new Dictionary<string, DataSet>();
        addedObjects = null;
    }

    public void deactivateDataSet(string dataset)
    {
        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        
        // The tracker is stopped even when the name is unknown, and it is not started again here;
        // a later activateDataSet or LoadDataSet restarts it.
        objectTracker.Stop();
            
        if (dataset != null && dataset != string.Empty && dataSetsLoaded != null && dataSetsLoaded.ContainsKey(dataset))
        {
            DataSet dataSet = dataSetsLoaded[dataset];
            if (dataSet != null && dataSetActive(dataset))
            { 
                objectTracker.DeactivateDataSet(dataSetsLoaded[dataset]);
            }
        }
    }

    public bool dataSetActive(string dataSet)
    {
        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

        // Indexes the dictionary directly, so a name that was never loaded throws
        // KeyNotFoundException; deactivateDataSet checks ContainsKey before calling this.
        if (dataSetsLoaded[dataSet] == null)
            return false;

        IEnumerable<DataSet> activeDataSets = objectTracker.GetActiveDataSets();
        // Compares by reference against the tracker's currently active sets.
        foreach (DataSet activeDataSet in activeDataSets)
        {
            if (activeDataSet == dataSetsLoaded[dataSet])
            {
                return true;
            }
        }

        return false;
    }

    public void activateDataSet(string dataset)
    {
        if (dataset != null && dataset != string.Empty && dataSetsLoaded != null && dataSetsLoaded.ContainsKey(dataset))
        {
            ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

            if (dataSetsLoaded[dataset] != null)
            {
                objectTracker.Stop();
                objectTracker.ActivateDataSet(dataSetsLoaded[dataset]);
                objectTracker.Start();
            }
        }
    }
    
    public void LoadDataSet(GameObject parent)
    {
        StartCoroutine(coLoadDataSet(parent));
    }

    private IEnumerator coLoadDataSet(GameObject parent)
    {
        // Waits one frame before touching the tracker.
        yield return null;

        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        DataSet dataSet = objectTracker.CreateDataSet();

        if (addedObjects == null)
        {
            addedObjects = new List<GameObject>();
        }
     
        // If loading fails, the new dataset is destroyed, nothing is stored and the tracker is
        // left as it was.
        if (dataSet.Load(dataSetName))
        {
            // Loading the same name again replaces the earlier entry, which is deactivated and
            // destroyed first.
            if (dataSetsLoaded.ContainsKey(dataSetName))
            {
                objectTracker.Stop();
                objectTracker.DeactivateDataSet(dataSetsLoaded[dataSetName]);
                objectTracker.DestroyDataSet(dataSetsLoaded[dataSetName], false);
            }
            dataSetsLoaded[dataSetName] = dataSet;
            objectTracker.Stop();  // stop tracker so that we can add new dataset
            // A false result leaves the set stored in dataSetsLoaded, and the code goes on
            // regardless.
            if (!objectTracker.ActivateDataSet(dataSet))
            {
                // Note: ImageTracker cannot have more than 100 total targets activated
            }
            // Started again, as activateDataSet does, so the new targets are tracked.
            objectTracker.Start();

            IEnumerable<TrackableBehaviour> tbs = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
            // Only objects still named "New Game Object" are taken. Renaming them to their
            // trackable name below means later loads skip objects already adopted.
            foreach (TrackableBehaviour tb in tbs) {
                if (tb.name == "New Game Object") {

                    // add additional script components for trackable
                    
                    tb.gameObject.transform.parent = parent.transform;
                    tb.gameObject.name = tb.TrackableName;

                    // Only that one parent name gets the default event handler; every adopted
                    // object gets TurnOffBehaviour.
                    if (parent.name == "CokeClassicUniqParent") {
                        tb.gameObject.AddComponent<DefaultTrackableEventHandler>();
                    }

                    addedObjects.Add(tb.gameObject);
                    tb.gameObject.AddComponent<TurnOffBehaviour>();
                    
                    // The augmentation copy is added only for the default data set name. It is
                    // centered on the target at half scale and activated whatever the prefab's own
                    // active state.
                    if (augmentationObject != null && dataSetName == "CokeBrands")
                    {
                        GameObject augmentation = Instantiate(augmentationObject);
                        augmentation.transform.parent = tb.gameObject.transform;
                        augmentation.transform.localPosition = new Vector3(0f, 0f, 0f);
                        augmentation.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                        augmentation.gameObject.SetActive(true);
                    }
                }
            }
        }
        else
        {
            objectTracker.DestroyDataSet(dataSet, false);
        }
    }
}
