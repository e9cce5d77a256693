/*
 * Opens the Windows shell folder dialog on its own STA thread so the Unity main thread keeps
 * running, then hands the chosen path back through a result that the caller polls. Open starts two
 * threads: the dialog thread and a second thread that keeps lifting any cursor clip rectangle
 * while the dialog is up. The volatile _open flag is shared by both threads and by UpdateCursor;
 * it tells each of them when the dialog has closed. UpdateCursor saves Unity's cursor state on its
 * first call after opening and forces the cursor free. It must be called again after the dialog
 * closes to restore that state. TakeResult then returns the picked path once.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UnityEngine;

namespace UltrakillV1.Modules.AssetSetup
{
    // Native Windows folder browser.
    public static class FolderPicker
    {
        /// <summary>
        /// Cleared by the dialog thread and read by the main thread and the unclip thread, so it is
        /// volatile and not a plain bool.
        /// </summary>
        private static volatile bool _open;
        /// <summary>
        /// Set only when the shell resolved a file-system path; it stays null if the dialog was
        /// cancelled or failed.
        /// </summary>
        private static string _result;
        /// <summary>
        /// Ensures the cursor state is saved only once per dialog; a second save would record the
        /// already freed cursor and lose the game's lock state.
        /// </summary>
        private static bool _cursorReleased;
        private static CursorLockMode _savedLock;
        private static bool _savedVisible;

        public static bool IsOpen => _open;

        public static void UpdateCursor()
        {
            if (_open)
            {
                if (!_cursorReleased)
                {
                    _savedVisible = Cursor.visible;
                    _savedLock = Cursor.lockState;
                    _cursorReleased = true;
                }
                // Keep the cursor free while the dialog is up.
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                // A null rectangle removes any confinement of the cursor to a region; failures of
                // the native call are ignored.
                try { ClipCursor(IntPtr.Zero); } catch (Exception) { }
            }
            else if (_cursorReleased)
            {
                _cursorReleased = false;
                Cursor.visible = _savedVisible;
                Cursor.lockState = _savedLock;
            }
        }

        /// <summary>
        /// Returns the path at most once, because the field is cleared; it returns null while the
        /// dialog is open or after a cancel.
        /// </summary>
        public static string TakeResult()
        {
            var r = _result;
            _result = null;
            return r;
        }

        public static void Open(string title)
        {
            // A call made while a dialog is already up is ignored, so only one dialog can exist at
            // a time.
            if (_open) return;
            _open = true;
            IntPtr owner = IntPtr.Zero;
            // The active window becomes the dialog's owner so the dialog stays tied to the game
            // window; if the lookup throws, IntPtr.Zero leaves it without an owner.
            try { owner = GetActiveWindow(); } catch (Exception) { }
            UpdateCursor();

            // Keep un-clipping the cursor from a background thread until the dialog closes.
            new Thread(() =>
            {
                while (_open)
                {
                    // The loop ends on the first failure of the native call, and otherwise when
                    // the dialog thread clears _open.
                    try { ClipCursor(IntPtr.Zero); } catch (Exception) { break; }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true, Name = "UltrakillV1 folder picker cursor" }.Start();

            var thread = new Thread(() =>
            {
                IntPtr buf = IntPtr.Zero;
                try
                {
                    // COM has to be initialized apartment-threaded on this thread for the
                    // new-style browse dialog.
                    CoInitializeEx(IntPtr.Zero, COINIT_APARTMENTTHREADED);
                    // A 2048-byte buffer holds 1024 UTF-16 characters for the display name that
                    // the dialog writes; it is freed in finally.
                    buf = Marshal.AllocHGlobal(2048);
                    var info = new BROWSEINFO
                    {
                        hwndOwner = owner,
                        pszDisplayName = buf,
                        lpszTitle = title,
                        ulFlags = BIF_RETURNONLYFSDIRS | BIF_NEWDIALOGSTYLE
                    };
                    IntPtr pidl = SHBrowseForFolderW(ref info);
                    if (pidl != IntPtr.Zero)
                    {
                        var path = new StringBuilder(1024);
                        // The selection is converted from an item ID list to a path of at most
                        // 1024 characters, and the ID list is then released with the COM
                        // allocator.
                        if (SHGetPathFromIDListW(pidl, path)) _result = path.ToString();
                        CoTaskMemFree(pidl);
                    }
                }
                catch (Exception) { }
                finally
                {
                    if (buf != IntPtr.Zero) Marshal.FreeHGlobal(buf);
                    // Clearing the flag in finally ends the unclip loop and lets UpdateCursor
                    // restore the cursor, even if the dialog threw.
                    _open = false;
                }
            })
            { IsBackground = true, Name = "UltrakillV1 folder picker" };
            // The apartment state must be set before Start; the shell dialog requires an STA
            // thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private const uint BIF_RETURNONLYFSDIRS = 0x00000001;
        private const uint BIF_NEWDIALOGSTYLE = 0x00000040;
        private const uint COINIT_APARTMENTTHREADED = 0x2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            public IntPtr lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHBrowseForFolderW(ref BROWSEINFO info);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SHGetPathFromIDListW(IntPtr pidl, StringBuilder path);

        [DllImport("ole32.dll")]
        private static extern int CoInitializeEx(IntPtr reserved, uint flags);

        [DllImport("ole32.dll")]
        private static extern void CoTaskMemFree(IntPtr pointer);

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        private static extern bool ClipCursor(IntPtr rect);
    }
}
