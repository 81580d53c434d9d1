/*
 * Declares the COM contract for the energy saver. IEnergySaver offers battery and activity queries
 * plus activate, deactivate, option and uninstall calls. SaverOptionsGroups numbers the option
 * groups passed to addPowerPropertyGroup, and IEnergySaverHandler is the callback told when the
 * saver's state changes. Both interfaces derive from IUnknown, so native callers bind to methods
 * by vtable slot in declaration order.
 */
namespace EnergySaver
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true), 
    System.Runtime.InteropServices.GuidAttribute("C75525B7-6D51-4E27-BBC4-144E67CC9C03"), 
    System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnergySaver
    {
        /// <summary>
        /// PreserveSig keeps each signature exactly as declared, so results come back as plain
        /// values with no HRESULT-to-exception translation. Keep the method order unchanged,
        /// because it fixes the vtable slots.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        int isOnBattery();
            
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        void activate();
            
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        void deactivate();

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        void uninstall();

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        int isActive();

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        void setActiveOptions();

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        void addPowerPropertyGroup([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string name,
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)] SaverOptionsGroups optionsGroup);
    }

    public enum SaverOptionsGroups
    {
        /// <summary>
        /// Values start at 1 and addPowerPropertyGroup marshals them as a 32-bit integer, so native
        /// code must use the same numbers.
        /// </summary>
        REDUCE_BRIGHTNESS = 1,
        SET_POWER_TIMERS = 2,
        CPU_OPTIMIZATION = 3,
        VIDEO_OPTIMIZATION = 4,
    }

    [System.Runtime.InteropServices.ComVisibleAttribute(true), 
    System.Runtime.InteropServices.GuidAttribute("66C46B10-51D3-4221-AD43-410EFEB9D34C"), 
    System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnergySaverHandler
    {
        void energySaverStateChanged();
    }
}
