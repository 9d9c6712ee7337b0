/*
 * On-screen log viewer. Open subscribes to Unity log messages and, on first use only, builds the
 * FairyGUI view and wires its buttons. Close unsubscribes and detaches the view but keeps it for
 * reuse. Each message goes into a bounded list, and the list widget is rebuilt from that list
 * after every change.
 */
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;

public class TestConsole
{
    public int maxLogCount = 20;
    List<string> log_list = new List<string>();
    public bool errorAutoOpen;
    bool isOn = false;
    GComponent _log_view;
    GButton buttonClear;
    GButton buttonOpen;
    GList list;
    Controller log_controller;

    bool _open;
    bool _init;

    public void Open()
    {
        // The _open guard keeps the handler from being subscribed twice, which would add every
        // message twice.
        if(_open)
            return;
        _open = true;
        Application.logMessageReceived += HandleLog;
        if (!_init)
        {
            UIPackage.AddPackage("base/embed/ui/DebugLog");
            _log_view = UIPackage.CreateObjectFromURL("ui://DebugLog/Main").asCom;
            _log_view.MakeFullScreen();
            buttonClear = _log_view.GetChild("btn_clear").asButton;
            buttonOpen = _log_view.GetChild("btn_open").asButton;
            list = _log_view.GetChild("list").asList;
            log_controller = _log_view.GetController("log");
            EventRegister();
            _init = true;
        }
        
        _log_view.AddRelation(GRoot.inst, FairyGUI.RelationType.Size, false);
        GRoot.inst.AddChild(_log_view);
    }

    public void Close()
    {
        if(!_open)
            return;
        _open = false;
        Application.logMessageReceived -= HandleLog;
        if(!_init)
            return;
        _log_view.RemoveFromParent();
    }

    private void FillList()
    {
        list.RemoveChildrenToPool();
        foreach (var item in log_list)
        {
            GComponent comp = list.AddItemFromPool() as GComponent;
            comp.GetChild("n0").asTextField.text = item;
        }
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        log_list.Add(logString);
        // With errorAutoOpen set, an error switches the controller to page 1 and marks the panel
        // as on, so the next button press switches it back.
        if (type == LogType.Error && errorAutoOpen)
        {
            isOn = true;
            log_controller.selectedIndex = 1;
            
        }
        // Oldest entries drop first; with maxLogCount 20, the 21st message removes the first.
        if (log_list.Count > maxLogCount)
        {
            log_list.RemoveAt(0);
        }

        FillList();
    }

    private void Clear()
    {
        log_list.Clear();
        FillList();
    }

    private void EventRegister()
    {
        buttonClear.onClick.Set(() =>
        {
            Clear();
        });

        buttonOpen.onClick.Set(() =>
        {
            isOn = !isOn;
            log_controller.selectedIndex = isOn ? 1 : 0;
            // Removing and re-adding the view puts it last among GRoot's children, so it draws
            // above the other UI.
            _log_view.RemoveFromParent();
            GRoot.inst.AddChild(_log_view);
        });
    }
}
