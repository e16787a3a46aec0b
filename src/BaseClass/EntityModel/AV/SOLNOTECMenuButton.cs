/*
 * Navigation keys for a device's menus: thirteen handlers that a caller invokes with a
 * SOLNOTECCommandFunction, plus five flags for further keys. The handlers stay null until a device
 * assigns them, and the flags start false and are never read by this class.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.BaseClass.EntityModel.AV
{
    public class SOLNOTECMenuButton
    {
        /// <summary>
        /// The Kodi tests hold Down with High and end it with Low, so one handler can keep acting
        /// between two calls instead of sending a single key.
        /// </summary>
        public Action<SOLNOTECCommandFunction> onUp;
        public Action<SOLNOTECCommandFunction> onDown;
        public Action<SOLNOTECCommandFunction> onLeft;
        public Action<SOLNOTECCommandFunction> onRight;
        public Action<SOLNOTECCommandFunction> onPageUp;
        public Action<SOLNOTECCommandFunction> onPageDown;
        public Action<SOLNOTECCommandFunction> onSelect;
        public Action<SOLNOTECCommandFunction> onBack;
        public Action<SOLNOTECCommandFunction> onHome;
        public Action<SOLNOTECCommandFunction> onMenu;
        public Action<SOLNOTECCommandFunction> onInfo;
        public Action<SOLNOTECCommandFunction> onOptions;
        public Action<SOLNOTECCommandFunction> onSettings;

        bool hasClearValue = false;
        public bool hasClear { get => hasClearValue; set => hasClearValue = value; }

        bool hasExitValue = false;
        public bool hasExit { get => hasExitValue; set => hasExitValue = value; }

        bool hasPopupMenuValue = false;
        public bool hasPopupMenu { get => hasPopupMenuValue; set => hasPopupMenuValue = value; }

        bool hasSearchValue = false;
        public bool hasSearch { get => hasSearchValue; set => hasSearchValue = value; }

        bool hasTopMenuValue = false;
        public bool hasTopMenu { get => hasTopMenuValue; set => hasTopMenuValue = value; }
    }
}
