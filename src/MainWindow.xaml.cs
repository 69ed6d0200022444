using System;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimPad_Audio_Editor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private OpenFileDialog fileBrowser;
        private System.Windows.Forms.FolderBrowserDialog folderBrowser;

        private Converter converter;
        private List<conversionItem> listViewCopy;

        private Recorder recorder;
        /// <summary>
        /// Initializes the main window of SimPad Audio Editor.
        /// Sets up the file and folder browsers, initializes the converter and recorder,
        /// and checks for command-line arguments to set the initial mode.
        /// </summary>
        public MainWindow()
        {
            // Named controls such as audioInputBox exist only after InitializeComponent, so
            // everything below must follow it.
            InitializeComponent();
            
            folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            fileBrowser = new OpenFileDialog();
            fileBrowser.Multiselect = true;
            
            converter = new Converter(this);
            listViewCopy = new List<conversionItem>();

            // The recorder fills this combo box with input devices. Its events change controls, so
            // they must be raised on the UI thread.
            recorder = new Recorder(audioInputBox);      
            recorder.Playback_Stopped += new EventHandler(Playback_Stopped);
            recorder.Playback_Start += new EventHandler(Playback_Start);
            recorder.Playback_RecStopped += new EventHandler(Playback_RecStopped);
            recorder.Recording_Stopped += new EventHandler(Recording_Stopped);
            recorder.Recording_Start += new EventHandler(Recording_Start);
            recorder.Recording_Broken += new EventHandler(Recording_Broken);
            recorder.Label_Update += new EventHandler(Label_Update);   
         
            // args[0] is the executable path, so the first user argument is args[1]. It is matched
            // case-insensitively as a substring, and if both words occur the SimPad check runs
            // last and wins. Changing SelectedItem raises ModeSelectionChanged, which resets the
            // labels.
            String[] args = System.Environment.GetCommandLineArgs();
            if (args.Length > 1 && args[1].ToLower().Contains("lleap"))
            {
                this.ModeSelector.SelectedItem = this.LleapMode;
            }
            if (args.Length > 1 && args[1].ToLower().Contains("simpad"))
            {
                this.ModeSelector.SelectedItem = this.SimPadMode;
            }
        }

        /// <summary>
        /// Duplicates are detected by full path with an exact, case-sensitive string comparison.
        /// listViewCopy and conversionList.Items must hold the same items for this to cover both.
        /// </summary>
        private bool itemExists(String path)
        {
            if (listViewCopy.Count > 0)
            {
                foreach (conversionItem item in listViewCopy)
                {
                    if (item.file == path)
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        #region UI Events

        /// <summary>
        /// Handles the Add button click event.
        /// Opens a file dialog to allow the user to select one or more audio files,
        /// then adds them to the conversion list if they don't already exist.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            int number;
            String byteString;
            // If every chosen file is already listed, this stays the starting folder for the next
            // dialog.
            String path = "C:\\Users\\Public\\Music";
            conversionItem item;

            // LLEAP mode takes .raw and .wma as input, SimPad mode takes .wav and .wma, matching
            // the conversion direction in the welcome text.
            if (ModeSelector.SelectedItem == LleapMode)
            {
                fileBrowser.Filter = "Sound files (*.raw and *.wma)|*.raw; *.wma";
            } 
            else
            {
                fileBrowser.Filter = "Sound files (*.wav and *.wma)|*.wav; *.wma";
            }
            if (fileBrowser.ShowDialog() == true)
            {
                foreach (String filePath in fileBrowser.FileNames)
                {
                    if (!itemExists(filePath))
                    {
                        
                        FileInfo f = new FileInfo(filePath);
                        number = (int)f.Length;

                        byteString = String.Format(new FileSizeFormatProvider(), "{0:fs}", number);
                        // Path.GetExtension keeps the leading dot, e.g. ".wma". The full path is
                        // the item's identity, used by itemExists and converterSetStatus.
                        item = new conversionItem(Path.GetFileNameWithoutExtension(filePath), byteString, Path.GetExtension(filePath), "Ready", filePath);
                        // Every add goes to both collections. The worker thread gets the plain
                        // list, because the ItemCollection belongs to the UI thread.
                        listViewCopy.Add(item);
                        conversionList.Items.Add(item);

                        path = filePath;
                    }
                }

                // The next dialog opens in the folder of the last newly added file.
                fileBrowser.InitialDirectory = converter.pathWithoutFile(path);
            }   
        }

        /// <summary>
        /// Handles the Remove button click event.
        /// Removes the selected items from the conversion list.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (conversionList.SelectedItems.Count > 0)
            {
                // Removing from Items changes SelectedItems, so the selection is copied first to
                // avoid modifying the collection being enumerated.
                foreach (conversionItem item in new System.Collections.ArrayList(conversionList.SelectedItems))
                {
                    conversionList.Items.Remove(item);
                    listViewCopy.Remove(item);
                }
            }
        }

        /// <summary>
        /// Handles the Clear button click event.
        /// Clears all items from the conversion list.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            conversionList.Items.Clear();
            listViewCopy.Clear();
        }

        /// <summary>
        /// Handles the Convert button click event.
        /// Starts a new thread to convert the audio files in the list to the selected format.
        /// Disables buttons during conversion to prevent user interaction.
        /// </summary>
        private void Convert_Click(object sender, RoutedEventArgs e)
        {
            // Read on the UI thread, since the worker cannot touch the TextBox.
            String outputFolder = outputText.Text;
            // Buttons come back only when the converter calls converterSetButton.
            ButtonsReady(false);
            Thread convertThread = new Thread(converter.convertList);
            // convertList gets this single object. The order list, folder, window, LLEAP flag is
            // what it unpacks, and the mode is fixed here on the UI thread. The list is a copy, so
            // files dropped during the run do not change the one the worker enumerates.
            object[] data = { new List<conversionItem>(listViewCopy), outputFolder, this, ModeSelector.SelectedItem == LleapMode };
            convertThread.Start(data);
        }

        /// <summary>
        /// Handles the Directory button click event.
        /// Opens a folder dialog to allow the user to select an output directory.
        /// </summary>
        private void Directory_Click(object sender, RoutedEventArgs e)
        {
            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                outputText.Text = folderBrowser.SelectedPath;
            }
        }

        /// <summary>
        /// Handles the mode selection change event.
        /// Updates the UI based on the selected mode (LLEAP or SimPad).
        /// </summary>
        private void ModeSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (ModeSelector.SelectedItem == LleapMode)
            {
                WelcomeText.Content = "Convert *.raw and *.wma files to LLEAP's *.wav format.";
                labelStatus.Content = "Ready to Record to .wav format.\nPlayback disabled because there is no recording.";
            }
            else
            {
                WelcomeText.Content = "Convert *.wav and *.wma files to SimPad's *.raw format.";
                labelStatus.Content = "Ready to Record to .raw format.\nPlayback disabled because there is no recording.";
            }
        }

        /// <summary>
        /// Enables or disables buttons based on the ready state.
        /// Subscribes or unsubscribes event handlers for buttons.
        /// </summary>
        private void ButtonsReady(Boolean value)
        {
            // The play button is left out, so playback stays usable during conversion.
            Add.IsEnabled = Remove.IsEnabled = Clear.IsEnabled = Convert.IsEnabled = Directory.IsEnabled = value;
            record.IsEnabled = refresh.IsEnabled = audioInputBox.IsEnabled = save.IsEnabled = fileText.IsEnabled = value;
            // Click handlers are attached in XAML. A false call detaches them and a true call adds
            // one more of each, so calls must alternate, false first.
            if (value)
            {
                Add.Click += new RoutedEventHandler(Add_Click);
                Remove.Click += new RoutedEventHandler(Remove_Click);
                Convert.Click += new RoutedEventHandler(Convert_Click);
                Clear.Click += new RoutedEventHandler(Clear_Click);
                Directory.Click += new RoutedEventHandler(Directory_Click);
                record.Click += new RoutedEventHandler(record_Click);
                refresh.Click += new RoutedEventHandler(refresh_Click);
                save.Click += new RoutedEventHandler(save_Click);
            } else {
                // Removal works with a new delegate because delegates compare equal by target and
                // method.
                Add.Click -= new RoutedEventHandler(Add_Click);
                Remove.Click -= new RoutedEventHandler(Remove_Click);
                Convert.Click -= new RoutedEventHandler(Convert_Click);
                Clear.Click -= new RoutedEventHandler(Clear_Click);
                Directory.Click -= new RoutedEventHandler(Directory_Click);
                record.Click -= new RoutedEventHandler(record_Click);
                refresh.Click -= new RoutedEventHandler(refresh_Click);
                save.Click -= new RoutedEventHandler(save_Click);
            }
        }
        #endregion

        #region Converter

        /// <summary>
        /// Sets the status of a conversion item in the UI.
        /// </summary>
        public void converterSetStatus(conversionItem item)
        {
            // Every row with the same file path gets the status. This touches the list view, so it
            // must run on the UI thread.
            foreach (conversionItem i in conversionList.Items)
            {
                if (i.file == item.file)
                {
                    i.status = item.status;
                }
            }
            // Redraws the rows so the changed status text appears.
            conversionList.Items.Refresh();
        }

        /// <summary>
        /// Enables the UI buttons after conversion is complete.
        /// </summary>
        public void converterSetButton()
        {
            ButtonsReady(true);
        }

        /// <summary>
        /// Enables the UI buttons after conversion is complete and sets the status message.
        /// </summary>
        public void converterSetButton(String status)
        {
            labelStatus.Content = status;
            ButtonsReady(true);
        }
        #endregion
        #region Recorder
        /// <summary>
        /// Handles the Record button click event.
        /// Starts or stops recording audio from the selected input device.
        /// </summary>
        private void record_Click(object sender, RoutedEventArgs e)
        {
            recorder.recordToTemp(outputText, audioInputBox);
        }

        /// <summary>
        /// Handles the Play button click event.
        /// Starts or stops playback of the recorded audio.
        /// </summary>
        private void play_Click(object sender, RoutedEventArgs e)
        {
            recorder.playTempWave();
        }

        /// <summary>
        /// Handles the Refresh button click event.
        /// Refreshes the list of available audio input devices.
        /// </summary>
        private void refresh_Click(object sender, RoutedEventArgs e)
        {
            recorder.refresh(audioInputBox);
        }

        /// <summary>
        /// Handles the Save button click event.
        /// Saves the recorded audio to a file and optionally converts it to the SimPad format.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            // A null name means the recorder rejected the text. The string literal below is the
            // value getRecordingFile gives when nothing was recorded.
            String filename = recorder.startSaveFile(fileText.Text);
            String loc = recorder.getRecordingFile();
            if (filename != null && loc != "No recording available")
            {
                // Joined by plain concatenation. With an empty output folder the path starts with
                // a backslash, i.e. the root of the current drive.
                String savePath = String.Format("{0}\\{1}", outputText.Text, filename);
                // Checked first so an existing file is never overwritten.
                if (File.Exists(savePath))
                {
                    sendMessage("Filename rejected", "Filename already exists.", "Warning");
                    return;
                }
                else if (!File.Exists(loc))
                {
                    sendMessage("Redundancy", "Previous recording already saved.", "Information");
                    return;
                }

                ButtonsReady(false);

                // Playback and recording stop before copying, so the temporary file is no longer
                // being written or read.
                recorder.stopPlaying();
                recorder.stopRecording();
                play.Content = FindResource("Play");
                play.IsEnabled = false;

                if (ModeSelector.SelectedItem == LleapMode)
                {
                    try
                    {
                        File.Copy(loc, savePath);
                    }
                    catch (Exception exe)
                    {
                        // E.g. a missing or read-only output folder; the recording stays and can
                        // be saved again.
                        sendMessage("ERROR: File not saved", savePath + " could not be saved.\n" + exe.Message, "Error");
                        ButtonsReady(true);
                        return;
                    }
                    labelStatus.Content = "Ready to Record to .wav format.\nPlayback disabled because there is no recording.\nFile saved to Output folder.";
                    try
                    {
                        // A failed delete is ignored; the temporary file then stays and can be
                        // saved again.
                        File.Delete(loc);
                    }
                    catch (Exception) { }
                    ButtonsReady(true);
                }
                else
                {
                    // Buttons stay disabled until the converter calls converterSetButton with a
                    // status.
                    Thread convert = new Thread(converter.convertRecording);
                    object[] data = { loc, savePath };
                    convert.Start(data);
                }
            }
        }

        /// <summary>
        /// Handles the Playback_Stop event.
        /// Sets the play button content to the "Play" resource.
        /// </summary>
        private void Playback_Stopped(object sender, EventArgs e)
        {
            play.Content = FindResource("Play");
        }

        /// <summary>
        /// Handles the Playback_Start event.
        /// Sets the play button content to the "Pause" resource.
        /// </summary>
        private void Playback_Start(object sender, EventArgs e)
        {
            play.Content = FindResource("Pause");
        }

        /// <summary>
        /// Handles the Playback_RecStopped event.
        /// Disables the play button and sets its content to the "Play" resource.
        /// </summary>
        private void Playback_RecStopped(object sender, EventArgs e)
        {
            play.Content = FindResource("Play");
            play.IsEnabled = false;
        }

        /// <summary>
        /// Handles the Recording_Stopped event.
        /// Sets the record button content to the "Record" resource and enables the play button.
        /// </summary>
        private void Recording_Stopped(object sender, EventArgs e)
        {
            record.Content = FindResource("Record");
            play.IsEnabled = true;
        }

        /// <summary>
        /// Handles the Recording_Start event.
        /// Sets the record button content to the "Stop" resource.
        /// </summary>
        private void Recording_Start(object sender, EventArgs e)
        {
            record.Content = FindResource("Stop");
        }

        /// <summary>
        /// Handles the Recording_Broken event.
        /// Sets the record button content to the "Record" resource.
        /// </summary>
        private void Recording_Broken(object sender, EventArgs e)
        {
            record.Content = FindResource("Record");
        }

        /// <summary>
        /// Handles the Label_Update event.
        /// Updates the content of the labelStatus control with the provided sender.
        /// </summary>
        private void Label_Update(object sender, EventArgs e)
        {
            // The status text travels in sender, not the raising object; anything but a string
            // makes this cast throw.
            labelStatus.Content = (String)sender;
        }

        /// <summary>
        /// Sends a message box with the specified headline, message, and type.
        /// </summary>
        /// <param name="headline">The title of the message box.</param>
        /// <param name="message">The message to display in the message box.</param>
        /// <param name="type">The type of message box, which determines the icon and buttons displayed.</param>
        private void sendMessage(String headline, String message, String type)
        {
            MessageBoxImage icon;
            MessageBoxButton buttons = MessageBoxButton.OK;
            // Unknown types show no icon.
            switch (type)
            {
                case "Error":
                    icon = MessageBoxImage.Error;
                    break;
                case "Warning":
                    icon = MessageBoxImage.Warning;
                    break;
                case "Information":
                    icon = MessageBoxImage.Information;
                    break;
                default:
                    icon = MessageBoxImage.None;
                    break;
            }
            System.Windows.MessageBox.Show(message, headline, buttons, icon);
        }

        #endregion
        /// <summary>
        /// Handles the DragOver event for the conversionList.
        /// Checks if the dragged data contains supported audio files (WAV or WMA).
        /// If not, sets the drag effect to none and marks the event as handled.
        /// </summary>
        private void conversionList_DragOver(object sender, DragEventArgs e)
        {
            // One .wav or .wma file is enough to allow the drag, while Drop
            // filters each file again.
            Boolean reject = true;
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop, true) == true)
            {
                foreach (String filepath in e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as String[])
                {
                    // Case-sensitive, so ".WAV" does not match. Unlike Add, the accepted types do
                    // not depend on the mode.
                    if (Path.GetExtension(filepath) == ".wav" || Path.GetExtension(filepath) == ".wma")
                    {
                        reject = false;
                        break;
                    }
                }
            }
            else
            {
                reject = false;
            }

            // When the drag is allowed, Effects keeps the value the system offered.
            if (reject)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the Drop event for the conversionList.
        /// Processes the dropped files and adds supported audio files (WAV or WMA) to the conversion list.
        /// </summary>
        private void conversionList_Drop(object sender, DragEventArgs e)
        {
            int number;
            String byteString;

            // null when the dropped data holds no file list.
            String[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as String[];
            if (files == null)
            {
                return;
            }

            foreach (String filepath in files)
            {
                if (Path.GetExtension(filepath) == ".wav" || Path.GetExtension(filepath) == ".wma")
                {
                    if (!itemExists(filepath))
                    {
                        FileInfo f = new FileInfo(filepath);
                        number = (int)f.Length;

                        byteString = String.Format(new FileSizeFormatProvider(), "{0:fs}", number);

                        conversionItem item = new conversionItem(Path.GetFileNameWithoutExtension(filepath), byteString, Path.GetExtension(filepath), "Ready", filepath);
                        listViewCopy.Add(item);
                        conversionList.Items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Window_Closed event.
        /// Stops playback when the window is closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Only playback is stopped here; recording is left as it is.
            recorder.stopPlaying();
        }
    }
}
