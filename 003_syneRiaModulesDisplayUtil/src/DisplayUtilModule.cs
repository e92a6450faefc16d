/*
 * Lets a hotkey make any chosen screen the primary display. The module asks the framework for an
 * IHotKey implementation. When one arrives, it registers one action per screen, carrying the
 * screen index as the action's extra value. When that module is unloaded, or this one shuts down
 * outside a framework shutdown, it unregisters those actions. setPrimaryScreen maps a Screen index
 * to its adapter name and stages the chosen monitor at the desktop origin with CDS_SET_PRIMARY. It
 * then stages every other monitor at its old offset from the chosen one and applies everything in
 * one final call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

using syneRia;
using syneRia.Framework;
using syneRia.Framework.Bases;
using syneRia.Framework.Interfaces;
using syneRia.Modules.HotKey;
using syneRia.Modules.HotKey.Interfaces;

namespace syneRia.Modules.DisplayUtil {
    public class DisplayUtilModule : ModuleBase {


        /// <summary>
        /// There are two overloads of one entry point. The ref DEVMODE form stages a mode for a
        /// named device. The pointer form lets setPrimaryScreen pass null as the mode, which a ref
        /// parameter cannot take.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "ChangeDisplaySettingsEx")]
        private static extern unsafe long ChangeDisplaySettingsEx(string deviceName, ref DEVMODE devMode, void* hwnd, int flags, void* lParam);
        [DllImport("User32.dll", EntryPoint = "ChangeDisplaySettingsEx")]
        private static extern unsafe long ChangeDisplaySettingsEx(string deviceName, void* devMode, void* hwnd, int flags, void* lParam);
        [StructLayout(LayoutKind.Sequential)]
        public struct DEVMODE {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;

            /// <summary>
            /// dmPosition is only meaningful when DM_POSITION is set in dmFields, and
            /// setPrimaryScreen checks that bit before writing it.
            /// </summary>
            public POINTL dmPosition;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;

            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINTL {
            public int x;
            public int y;
        }


        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        /// <summary>
        /// CDS_SET_PRIMARY marks the primary device, CDS_UPDATEREGISTRY persists the change, and
        /// CDS_NORESET stages it without applying it yet.
        /// </summary>
        const int CDS_SET_PRIMARY = 0x00000010;
        const int CDS_UPDATEREGISTRY = 0x00000001;
        const int CDS_NORESET = 0x10000000;
        const int CDS_RESET = 0x40000000;
        const int DM_POSITION = 0x00000020;

        /// <summary>
        /// Asks EnumDisplaySettings for the mode in use now rather than for a numbered mode from
        /// the device's list.
        /// </summary>
        public const int ENUM_CURRENT_SETTINGS = -1;


        /// <summary>
        /// Raw buffer passed to EnumDisplayDevices, laid out as the wide (two bytes a character)
        /// DISPLAY_DEVICE that the Unicode call fills. Field offsets follow one after another:
        /// 4+64=68, 68+256=324, 324+4=328, 328+256=584, 584+256=840, which is the buffer length.
        /// </summary>
        public class DisplayDevice {
            byte[] data;
            /// <summary>
            /// EnumDisplayDevices reads cb to learn the buffer size, so the constructor writes 840
            /// into the first four bytes.
            /// </summary>
            public DisplayDevice() {
                data = new byte[840];
                cb = data.Length;
            }

            public byte[] Data  {
                get { return data; }
            }

            public int cb {
                get { return BitConverter.ToInt32(Data, 0); }
                set { BitConverter.GetBytes(value).CopyTo(Data, 0); }
            }
            /// <summary>
            /// Each string is decoded from its fixed slot, and the NUL padding after the text is
            /// trimmed.
            /// </summary>
            public string DeviceName {
                get { return System.Text.Encoding.Unicode.GetString(Data, 4, 64).TrimEnd('\0'); }
            }
            public string DeviceString {
                get { return System.Text.Encoding.Unicode.GetString(Data, 68, 256).TrimEnd('\0'); }
            }
            /// <summary>
            /// The 32-bit value at offset 324 is read as DisplayDeviceState bits.
            /// </summary>
            public DisplayDeviceState StateFlags {
                get { return (DisplayDeviceState)BitConverter.ToInt32(Data, 324); }
            }
            public string DeviceID {
                get { return System.Text.Encoding.Unicode.GetString(Data, 328, 256).TrimEnd('\0'); }
            }
            public string DeviceKey {
                get { return System.Text.Encoding.Unicode.GetString(Data, 584, 256).TrimEnd('\0'); }
            }

            public override string ToString() {
                return String.Format("{0}: {1}", DeviceName, DeviceString);
            }
        }

        /// <summary>
        /// With lpDevice null, this enumerates adapters. It fills the buffer for index iDevNum and
        /// returns false once the index passes the last adapter.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "EnumDisplayDevices", CharSet = CharSet.Unicode)]
        public static extern bool EnumDisplayDevices(string lpDevice, int iDevNum, byte[] lpDisplayDevice, int dwFlags);

        private const int DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x1;

        [Flags]
        public enum DisplayDeviceState: int {
            DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x00000001,
            DISPLAY_DEVICE_MULTI_DRIVER = 0x00000002,
            DISPLAY_DEVICE_PRIMARY_DEVICE = 0x00000004,
            DISPLAY_DEVICE_MIRRORING_DRIVER = 0x00000008,
            DISPLAY_DEVICE_VGA_COMPATIBLE = 0x00000010,
            DISPLAY_DEVICE_REMOVABLE = 0x00000020,
            DISPLAY_DEVICE_MODESPRUNED = 0x08000000,
            DISPLAY_DEVICE_REMOTE = 0x04000000,
            DISPLAY_DEVICE_DISCONNECT = 0x02000000,
        }


        /// <summary>
        /// Set only through setHotKeyModule. While it is null, configureHotKeyModule does nothing.
        /// </summary>
        IHotKey _hotKeyModule = null;

        public DisplayUtilModule()
            : base() { }

        /// <summary>
        /// With a single screen, no actions are registered. Each action id is the constant followed
        /// by the index, for example "setPrimaryScreen1" for index 1. That index is also passed as
        /// the extra value the handler reads back. The screen count is read at registration, so
        /// screens added later get no action.
        /// </summary>
        private void configureHotKeyModule() {
            if (_hotKeyModule != null) {
                if (Screen.AllScreens.Length > 1) {
                    for(int i=0; i<Screen.AllScreens.Length; i++) {
                        _hotKeyModule.RegisterAction(this, new HotKeyAction(
                            Constants.HotKeyActionIdSetPrimaryScreen+i,
                            "Set screen "+i+" as primary screen.",
                            "Sets screen "+i+" as the primary screen.",
                            _hotKeyModule_setPrimaryScreen,
                            i,
                            this));
                    }
                }
            }
        }

        /// <summary>
        /// Extra was boxed from the int loop index in configureHotKeyModule, so it unboxes back to
        /// int.
        /// </summary>
        void _hotKeyModule_setPrimaryScreen(HotKeyAction action) {
            setPrimaryScreen((int)action.Extra);
        }

        /// <summary>
        /// The caller passes a Screen.AllScreens index. The adapters need not be listed in the
        /// order of the screens, and some are not attached to the desktop, so the adapter is the
        /// one that the screen names as its device. Gives null when there is no such adapter.
        /// </summary>
        private string getDisplayDeviceName(int id) {
            // id must be a valid Screen.AllScreens index, or the array access throws
            // IndexOutOfRangeException.
            string screenDeviceName = Screen.AllScreens[id].DeviceName;
            DisplayDevice device = new DisplayDevice();
            bool gotDevice = EnumDisplayDevices(null, 0, device.Data, 0);
            // Each index gets a fresh buffer so cb is set again. The loop stops at the first name
            // match or when enumeration fails. For example, if the screen names the third adapter,
            // indexes 0 and 1 are skipped and index 2 matches.
            for (int i = 1; gotDevice && device.DeviceName != screenDeviceName; i++) {
                device = new DisplayDevice();
                gotDevice = EnumDisplayDevices(null, i, device.Data, 0);
            }
            return gotDevice ? device.DeviceName : null;
        }

        /// <summary>
        /// Captures the bounds of every screen at construction, so later offsets describe the
        /// arrangement from before any change is staged.
        /// </summary>
        private class MultiScreenLayout {
            Rectangle[] _screens;
            public MultiScreenLayout() {
                _screens = new Rectangle[Screen.AllScreens.Length];
                for(int i = 0; i<Screen.AllScreens.Length; i++) {
                    _screens[i] = Screen.AllScreens[i].Bounds;
                }
            }

            /// <summary>
            /// Returns the top-left of screenIndex minus the top-left of baseIndex. For example,
            /// base at (1920,0) and the other screen at (0,0) gives (-1920,0). That keeps the other
            /// screen to the left once the base moves to the origin.
            /// </summary>
            public DisplayUtilModule.POINTL getRelativeScreenLocation(int baseIndex, int screenIndex) {
                DisplayUtilModule.POINTL relativePoint = new POINTL();
                relativePoint.x = _screens[screenIndex].Left - _screens[baseIndex].Left;
                relativePoint.y = _screens[screenIndex].Top - _screens[baseIndex].Top;
                return relativePoint;
            }
         }

        /// <summary>
        /// Does nothing if screenId is already primary or is not a valid screen index, since the
        /// check below then never sets doChange.
        /// </summary>
        private unsafe void setPrimaryScreen(int screenId) {
            // The layout must be built before the first staged change so the offsets come from the
            // original positions.
            MultiScreenLayout layout = new MultiScreenLayout();
            bool doChange = false;
            for(int i=0; i<Screen.AllScreens.Length; i++) {
                Screen screen = Screen.AllScreens[i];
                // doChange becomes true only when screenId names an existing screen that is not
                // primary.
                if(i == screenId && !screen.Primary) {
                    doChange = true;
                }
            }

            string deviceName = null;
            // If no adapter matches the chosen screen, nothing is staged or applied.
            if(doChange && (deviceName = getDisplayDeviceName(screenId)) != null) {
                DEVMODE vDevMode = new DEVMODE();
                vDevMode.dmSize = (short) Marshal.SizeOf(typeof(DEVMODE));
                EnumDisplaySettings(deviceName, ENUM_CURRENT_SETTINGS, ref vDevMode);
                // The chosen monitor keeps its current mode and moves to the desktop origin, where
                // the primary one sits. This and the changes below are only staged (CDS_NORESET)
                // and take effect together with the last call.
                if ((DM_POSITION & vDevMode.dmFields) != 0) {
                    vDevMode.dmPosition.x = 0;
                    vDevMode.dmPosition.y = 0;
                }
                ChangeDisplaySettingsEx(deviceName, ref vDevMode, null, CDS_SET_PRIMARY | CDS_UPDATEREGISTRY | CDS_NORESET, null);


                // Each other screen keeps its old offset from the chosen one. For example, with
                // screens at (0,0) and (1920,0), choosing index 1 stages it at (0,0) and index 0
                // at (-1920,0). A screen whose adapter is not found is left unstaged.
                for (int i = 0; i < Screen.AllScreens.Length; i++) {
                    // deviceName is reused here and now holds the current loop screen's adapter.
                    if (i != screenId && (deviceName = getDisplayDeviceName(i)) != null) {
                        vDevMode = new DEVMODE();
                        vDevMode.dmSize = (short) Marshal.SizeOf(typeof(DEVMODE));
                        EnumDisplaySettings(deviceName, ENUM_CURRENT_SETTINGS, ref vDevMode);


                        // Computed from the snapshot taken before staging, not from the positions
                        // being changed.
                        DisplayUtilModule.POINTL relPosition = layout.getRelativeScreenLocation(screenId, i);

                        if ((DM_POSITION & vDevMode.dmFields) != 0) {
                            vDevMode.dmPosition.x = relPosition.x;
                            vDevMode.dmPosition.y = relPosition.y;
                        }
                        ChangeDisplaySettingsEx(deviceName, ref vDevMode, null, CDS_UPDATEREGISTRY | CDS_NORESET, null);



                        // The mode is read back, but the first change is only staged, so this is
                        // still the mode in use and the second call stages the same position.
                        EnumDisplaySettings(deviceName, ENUM_CURRENT_SETTINGS, ref vDevMode);





                        relPosition = layout.getRelativeScreenLocation(screenId, i);

                        if ((DM_POSITION & vDevMode.dmFields) != 0) {
                            vDevMode.dmPosition.x = relPosition.x;
                            vDevMode.dmPosition.y = relPosition.y;
                        }
                        ChangeDisplaySettingsEx(deviceName, ref vDevMode, null, CDS_UPDATEREGISTRY | CDS_NORESET, null);
                    }
                }
                // With no device and no mode, the staged settings of every device take effect.
                ChangeDisplaySettingsEx(null, null, null, 0, null);
            }
        }

        #region ModuleBase methods implementation
        public override string GetModuleId() {
            return Constants.ModuleId;
        }

        public override string GetModuleName() {
            return Constants.ModuleName;
        }

        /// <summary>
        /// Only places the request. The IHotKey module arrives later through IModuleLoaded, which
        /// is where actions get registered.
        /// </summary>
        public override void InitializeModule(IFramework framework) {
            framework.RequestImplementingModule(this, "IHotKey");
        }

        /// <summary>
        /// Only the "IHotKey" interface is handled; other interface names are ignored.
        /// </summary>
        public override void IModuleLoaded(string requestedInterface, IModule module) {
            if (requestedInterface == "IHotKey") {
                setHotKeyModule((IHotKey)module);
            }
        }

        public override void IModuleUnloaded(string requestedInterface, IModule module) {
            if (requestedInterface == "IHotKey") {
                setHotKeyModule(null);
            }
        }

        /// <summary>
        /// During a framework shutdown the actions are not unregistered; otherwise they are, and
        /// the reference is dropped.
        /// </summary>
        public override void ShutdownModule(bool frameworkShutdown) {
            if (!frameworkShutdown) {
                setHotKeyModule(null);
            }
        }

        /// <summary>
        /// Handles two transitions. Going from none to a module stores it and registers actions.
        /// Going from a module to null unregisters this module's actions and clears the field. A
        /// second module offered while one is held, or null when none is held, changes nothing.
        /// </summary>
        private void setHotKeyModule(IHotKey module) {
            if (module != null && _hotKeyModule == null) {
                _hotKeyModule = module;
                configureHotKeyModule();
            } else if (_hotKeyModule != null && module == null) {
                _hotKeyModule.UnregisterActions(this);
                _hotKeyModule = null;
            }
        }
        #endregion
    }
}
