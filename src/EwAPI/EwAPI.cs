namespace EwAPI {
    /// <summary>
    /// 
    ///                 Docking event callback prototype
    ///               
    ///
    /// <remarks>C# clients should use this type for direct bindings in their _EventHandler declarations.</remarks>
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("4714D4C0-5AA9-47F7-82FF-458B341E7052", "EwAPI._IEwDockingPaneXEvents_onClosePaneEventHandler")]
    public delegate void _IEwDockingPaneXEvents_onClosePaneEventHandler();
    /// <summary>
    /// 
    ///                 Docking event callback prototype
    ///               
    ///
    /// <remarks>C# clients should use this type for direct bindings in their _EventHandler declarations.</remarks>
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("4714D4C0-5AA9-47F7-82FF-458B341E7052", "EwAPI._IEwDockingPaneXEvents_onShowWindowEventHandler")]
    public delegate void _IEwDockingPaneXEvents_onShowWindowEventHandler();
}
