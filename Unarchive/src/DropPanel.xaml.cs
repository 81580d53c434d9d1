/*
 * Lets the user paste or drop files onto the main window's drop area and forwards each path to the
 * main window for extraction. The panel's password OK and Cancel buttons and the open button also
 * forward to the main window. Every action goes through the static App.MainWnd, so these handlers
 * depend on a live main window.
 */
using System;
using System.Linq;
using System.Data;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using ToolboxCommon;

namespace Unarchive
{
    public partial class DropPanel : UserControl
    {
        public DropPanel()
        {
            InitializeComponent();
        }

        internal void onMainPanelKeyDown(KeyEventArgs e)
        {
            // Either Ctrl key qualifies.
            if(e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                if(e.Key == Key.V)
                {
                    // Only file-drop lists are handled; any other clipboard content is ignored.
                    if(Clipboard.ContainsFileDropList())
                        foreach (String filename in (string[])Clipboard.GetData(DataFormats.FileDrop))
                        {
                            addUnarchiveItem(filename);
                        }
                }
            }
        }

        public void PasteCanvas_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                dropFileCanvas.startDragAnimation();
                foreach (string file in (string[])e.Data.GetData(DataFormats.FileDrop))
                {
                    addUnarchiveItem(file);
                }
            }
            // The animation is stopped after every drop, including drops without files.
            dropFileCanvas.stopDragAnimation();
        }

        private void addUnarchiveItem(string file)
        {
            App.MainWnd.runUnarchivation(file);
        }

        private bool checkDragType(IDataObject data)
        {
            // Only file drags start the animation.
            return (data.GetFormats().Contains(DataFormats.FileDrop));
        }

        private void MainPanel_DragEnter(object sender, DragEventArgs e)
        {
            if (!checkDragType(e.Data)) return;
            
            dropFileCanvas.startDragAnimation();
        }

        private void btnOkClick(object sender, RoutedEventArgs e)
        {
            App.MainWnd.onPasswordAccepted(txtPasswordbox.Password);
        }

        private void btnCancelClick(object sender, RoutedEventArgs e)
        {
            App.MainWnd.onPasswordCancel();
        }

        private void dropFileCanvasButtonClick()
        {
            App.MainWnd.onOpenButtonClicked();
        }
    }
}
