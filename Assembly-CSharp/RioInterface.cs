/*
 * Drives the workflow buttons of one use case. Every group is hidden at Start and revealed step by
 * step: objectives load, then deduce, then deploy and run, then actuality and change detection,
 * then delete. OnConfigLoaded must run before any click, because it sets the handler and finds
 * both child controllers. Each button array can hold several buttons, and null entries are
 * skipped.
 */
using fr_ixvitor_gind_model;
using gind_csharp_utils;
using RIOModel;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RioInterface : MonoBehaviour
{

    RioHandler handler;
    /// <summary>
    /// Found in OnConfigLoaded and null until then, so a deduce click before it throws.
    /// </summary>
    ObjectiveInterface objectiveController;
    DeduceMapInterface deduceController;


    public Button[] deduceButton;
    public Button[] deployButton;
    public Button[] deleteButton;
    public Button[] actualityButton;
    public GameObject[] predictAlert;

    /// <summary>
    /// The model produced by the last deduction, which deploy sends to the handler.
    /// </summary>
    genericModel genModel;

    /// <summary>
    /// Listeners are added only here, so reloading the config does not stack duplicate handlers.
    /// </summary>
    void Start()
    {
        RegisterButtonsEvent(deleteButton, OnDeleteClick);
        RegisterButtonsEvent(deployButton, OnDeployClick);
        RegisterButtonsEvent(deduceButton, OnDeduceClick);
        RegisterButtonsEvent(actualityButton, PushActuality);

        SetObjectVisibility(deployButton, false);
        SetObjectVisibility(deduceButton, false);
        SetObjectVisibility(deleteButton, false);
        SetObjectVisibility(actualityButton, false);
        SetObjectVisibility(predictAlert, false);
    }
   

    public void OnConfigLoaded()
    {
        handler = RioManager.Handler;
        deduceController = GetComponentInChildren<DeduceMapInterface>();
        objectiveController = GetComponentInChildren<ObjectiveInterface>();
        // Deduce is revealed only once objectives have arrived.
        objectiveController.LoadObjectives((RIOModel.Objective[] x) => {
            SetObjectVisibility(deployButton, false);
            SetObjectVisibility(deduceButton, true);
        });
    }

    public void ClearConfigInterface() {
        SetObjectVisibility(deployButton, false);
        SetObjectVisibility(deduceButton, false);
        SetObjectVisibility(deleteButton, false);
        SetObjectVisibility(actualityButton, false);
        SetObjectVisibility(predictAlert, false);
        // The null checks let this run before OnConfigLoaded has found the controllers.
        deduceController?.Reset();
        objectiveController?.Reset();
    }

    void OnDeduceEnded(genericModel model) {
        Debug.Log("Deduce Finished");
        // Both deploy and deduce are shown afterwards, so the user can deploy this model or deduce
        // again.
        genModel = model;

        SetObjectVisibility(deployButton, true);
        SetObjectVisibility(deduceButton, true);
    }

    public void OnDeduceClick()
    {
        Debug.Log("Deduce Started");
        // These stay hidden until OnDeduceEnded; if no DeduceMapInterface was found they stay
        // hidden.
        SetObjectVisibility(deduceButton, false);
        SetObjectVisibility(deployButton, false);
        SetObjectVisibility(deleteButton, false);

        // The objectives are passed in the order the user arranged them.
        if(deduceController != null) deduceController.Deduce(objectiveController.GetObjectives(), OnDeduceEnded);
    }
    public void OnDeployClick()
    {
        Debug.Log("Deploy and Run Started");
        SetObjectVisibility(deployButton, false);
        SetObjectVisibility(deduceButton, false);
        SetObjectVisibility(deleteButton, false);

        // The deploy button becomes visible only in OnDeduceEnded, so genModel is already set
        // here.
        handler.Process(genModel, OnProcessRunning);
    }

    private void OnProcessRunning(LocalMonitoringExchangeListener obj)
    {
        Debug.Log("Deploy and Run Finished");
        // The actuality button appears only while a process runs, and PushActuality hides it
        // again.
        SetObjectVisibility(actualityButton, true);

        // Change detection starts before the deduce view switches to its deploy state.
        handler.WaitForChanges(OnChangedDetected);
        deduceController.StartDeploy();
    }

    void OnChangedDetected(bool changeDetected)
    {
        // A false result means detection failed, so only a log line is written and the UI stays as
        // it is.
        if(changeDetected) {
            Debug.Log("Model changements detected");
            SetObjectVisibility(deleteButton, true);
            SetObjectVisibility(predictAlert, true);
        }
        else {
            Debug.Log("Run changements detection failed");
        }
    }

    void OnDeleteClick()
    {
        SetObjectVisibility(predictAlert, false);
        SetObjectVisibility(deployButton, false);
        SetObjectVisibility(deduceButton, false);
        SetObjectVisibility(deleteButton, false);

        ResetUsecase();
    }

    /// <summary>
    /// The nested callbacks run in order: handler exit, use-case reload, objective reload, and then
    /// the deduce button is shown.
    /// </summary>
    void ResetUsecase()
    {
        deduceController?.Reset();
        objectiveController?.Reset();

        handler.Exit(() => {
            handler.ReloadCurrentUseCase((UsecaseContext usecase) => {
                objectiveController.LoadObjectives((RIOModel.Objective[] x) => {
                    SetObjectVisibility(deduceButton, true);
                });
            });
        });
    }


    void SetObjectVisibility(GameObject[] go, bool value)
    {
        foreach (GameObject o in go)
        {
            if (o == null)
            {
                continue;
            }
            o.gameObject.SetActive(value);
        }
    }
    void SetObjectVisibility(Button[] btns, bool value)
    {
        foreach (Button b in btns)
        {
            if (b == null)
            {
                continue;
            }
            b.gameObject.SetActive(value);
        }
    }
    void RegisterButtonsEvent(Button[] btns, UnityAction callback) {
        foreach (Button b in btns)
        {
            if (b == null)
            {
                continue;
            }
            b.onClick.AddListener(callback);
        }
    }
    void UnregisterButtonsEvent(Button[] btns, UnityAction callback)
    {
        foreach (Button b in btns)
        {
            if (b == null)
            {
                continue;
            }
            b.onClick.RemoveListener(callback);
        }
    }

    public void PushActuality() {
        SetObjectVisibility(actualityButton, false);
        // Range with int bounds excludes the maximum, so names run from "TestActu-0" to
        // "TestActu-499".
        handler.AddActuality("TestActu-"+UnityEngine.Random.Range(0,500));
    }
}
