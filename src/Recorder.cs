using System;
using System.IO;
using System.Windows;

using NAudio.Wave;

namespace SimPad_Audio_Editor
{
    /// <summary>
    /// Holds at most one input stream, writer, reader and player at a time. The recording flag
    /// decides whether recordToTemp starts or stops.
    /// </summary>
    class Recorder
    {
        private WaveIn sourceStream = null;
        private WaveFileWriter waveWriter = null;

        private WaveFileReader waveReader = null;
        private IWavePlayer output = null;

        private bool recording;
        private string recordingFile;

        /*
         *  Playback events
         */
        public EventHandler Playback_Stopped;
        public EventHandler Playback_Start;
        public EventHandler Playback_RecStopped;

        /*
         *  Record events
         */
        public EventHandler Recording_Stopped;
        public EventHandler Recording_Start;
        public EventHandler Recording_Broken;

        public EventHandler Label_Update;


        /**
         *  Create a Recorder object.
         *  Fills the list of input sources.
         */
        public Recorder(System.Windows.Controls.ComboBox sourceList)
        {
            refresh(sourceList);
        }

        /**
         *  Rebuilds the list of input sources.
         */
        public void refresh(System.Windows.Controls.ComboBox sourceList)
        {
            System.Collections.Generic.List<WaveInCapabilities> source = new System.Collections.Generic.List<WaveInCapabilities>();

            /*
             * Build the source list
             */
            for (int i = 0; i < WaveIn.DeviceCount; i++)
            {
                source.Add(WaveIn.GetCapabilities(i));
            }

            sourceList.Items.Clear();

            foreach (var caps in source)
            {
                sourceList.Items.Add(caps.ProductName);
            }

        }

        /**
         * Parameters: textBox - Default output folder
         *             sourceList - List of input devices
         *             
         * Used to record sound to send folder as a temporary file.
         * Depending on a state a recording starts or stops.
         * 
         * The temporary file can be played back after the stop, 
         * but the recording is not saved if overwritten.
         */
        public void recordToTemp(System.Windows.Controls.TextBox textBox, System.Windows.Controls.ComboBox sourceList)
        {
            // The temp file always has the same name, so each new recording replaces the previous
            // one in the output folder. It is named only at the start, so a folder chosen during
            // the recording does not move the file that the stop reopens.
            if (!recording)
                recordingFile = System.String.Format("{0}\\tempRec.wav", textBox.Text);

            // Playback is torn down first so the reader releases the temp file. That file is
            // deleted before a new recording and reopened after a stop.
            stopPlaying();

            if (Playback_RecStopped != null)
            {
                Playback_RecStopped(this, null);
            }
            

            if (recording)
            { // Stops the Recording
                try
                {
                    stopRecording();
                }
                catch (NAudio.MmException exe)
                {
                    badRecording(sourceList, exe);
                    return;
                }

                // The flag is cleared only after a clean stop; on failure badRecording clears it.
                recording = false;
                if (Recording_Stopped != null)
                {
                    Recording_Stopped(this, null);
                }

                if (Label_Update != null)
                {
                    if (((MainWindow)System.Windows.Application.Current.MainWindow).ModeSelector.SelectedItem 
                        == ((MainWindow)System.Windows.Application.Current.MainWindow).LleapMode)
                        Label_Update("Recording Successfully created.\nPlay recording and save it as .wav", null);
                    else
                        Label_Update("Recording Successfully created.\nPlay recording and save it as .raw", null);
                }

                // The player is built only after stopRecording has disposed the writer, which
                // completes the wave header.
                setupPlayer();
                return;
            }

            // From here on the Recording is started

            if (textBox.Text == "")
            {
                sendMessage("No Destination", "No output folder specified.", "Information");
                return;
            }
            
                

            // A leftover temp file that cannot be deleted aborts before any device is opened.
            if (System.IO.File.Exists(recordingFile))
            {
                try
                {
                    System.IO.File.Delete(recordingFile);
                }
                catch (Exception exe) when (exe is IOException || exe is UnauthorizedAccessException)
                {
                    sendMessage("ERROR: IOException", recordingFile + " already exists and could not be deleted!", "Error");
                    return; 
                }
                
            }

            // -1 means no microphone is selected. The index is used directly as the WaveIn device
            // number, which holds because refresh adds devices in device order.
            if (sourceList.SelectedIndex == -1)
            {
                sendMessage("Input device", "Select a microphone.", "Information");
                return;
            }

            int deviceNumber = sourceList.SelectedIndex;
            try
            {
                sourceStream = new WaveIn();
                sourceStream.DeviceNumber = deviceNumber;
                // 44.1 kHz with the device's own channel count; the two-argument WaveFormat
                // constructor gives 16-bit samples.
                sourceStream.WaveFormat = new WaveFormat(44100, WaveIn.GetCapabilities(deviceNumber).Channels);
                sourceStream.DataAvailable += new EventHandler<WaveInEventArgs>(sourceStream_DataAvailable);
                waveWriter = new WaveFileWriter(recordingFile, sourceStream.WaveFormat);

                // The flag is set before StartRecording; if that throws, badRecording resets it.
                recording = true;

                sourceStream.StartRecording();
            }
            catch (NAudio.MmException exe)
            {
                badRecording(sourceList, exe);
                return;
            }
            catch (Exception exe) when (exe is IOException || exe is UnauthorizedAccessException)
            {
                // The temp file could not be created, e.g. in a missing or read-only folder.
                sourceStream.Dispose();
                sourceStream = null;
                sendMessage("ERROR: IOException", recordingFile + " could not be created!\n" + exe.Message, "Error");
                return;
            }
            if (Recording_Start != null)
            {
                Recording_Start(this, null);
            }
        }

        /**
         *  Plays before recorded temporary audio clip.
         *  After the playback stops it will be overwritten if a new recording is started.
         */
        public void playTempWave()
        {
            // Playback is ignored while the temp file is still being written.
            if (recording == true)
            {
                return;
            }

            // This acts as a toggle: Stopped or Paused plays, and Playing pauses. Any device error
            // disposes the player and builds a new one.
            switch (output.PlaybackState)
            {
                case PlaybackState.Stopped:
                    try
                    {
                        output.Play();
                    }
                    catch (NAudio.MmException exe)
                    {
                        sendMessage("ERROR: Audio Output", "Audio output device has been changed or removed \nThe output device will be reset \n" + exe.Message, "Error");
                        stopPlaying();
                        if (Playback_Stopped != null)
                        {
                            Playback_Stopped(this, null);
                        }
                        setupPlayer();
                        break;
                    }

                    if (Playback_Start != null)
                    {
                        Playback_Start(this, null);
                    }
                    break;
                case PlaybackState.Playing:
                    try
                    {
                        output.Pause();
                    }
                    catch (NAudio.MmException exe)
                    {
                        sendMessage("ERROR: Audio Output", "Audio output device has been changed or removed \nThe output device will be reset \n" + exe.Message, "Error");
                        stopPlaying();
                        if (Playback_Stopped != null)
                        {
                            Playback_Stopped(this, null);
                        }
                        setupPlayer();
                        break;
                    }

                    if (Playback_Stopped != null)
                    {
                        Playback_Stopped(this, null);
                    }
                    break;
                case PlaybackState.Paused:
                    try
                    {
                        output.Play();
                    }
                    catch (NAudio.MmException exe)
                    {
                        sendMessage("ERROR: Audio Output", "Audio output device has been changed or removed \nThe output device will be reset \n" + exe.Message, "Error");
                        stopPlaying();
                        if (Playback_Stopped != null)
                        {
                            Playback_Stopped(this, null);
                        }
                        setupPlayer();
                        break;
                    }

                    if (Playback_Start != null)
                    {
                        Playback_Start(this, null);
                    }
                    break;
                default:
                    sendMessage("ERROR: Audio player state", "Player not initialized.", "Error");
                    break;
            }
        }

        /**
         *  Sets up the player that can be used to play the last temporary recorded clip.
         */
        public void setupPlayer()
        {
            waveReader = new WaveFileReader(recordingFile);
            output = new WaveOut();

            WaveChannel32 stream = new WaveChannel32(waveReader);
            // Without this WaveChannel32 pads with silence forever, so the stream never ends and
            // PlaybackStopped never fires.
            stream.PadWithZeroes = false;
            output.Init(stream);

            // The handler rebuilds the player after each stop that stopPlaying did not make, so
            // the next Play starts from the beginning.
            output.PlaybackStopped += output_PlaybackStopped;
        }

        /**
         *  Stop recording and dispose input and writer.
         */
        public void stopRecording()
        {
            // Input is stopped before the writer is disposed, and sourceStream_DataAvailable
            // ignores buffers once waveWriter is null.
            if (sourceStream != null)
            {
                sourceStream.StopRecording();
                sourceStream.Dispose();
                sourceStream = null;
            }

            if (waveWriter != null)
            {
                waveWriter.Dispose();
                waveWriter = null;
            }
        }

        /**
         *  Dispose player and streams.
         */
        public void stopPlaying()
        {
            if (output != null)
            {
                // Stop is called only while playing; Dispose then releases the player in every
                // state. The handler is unhooked first, so this stop does not rebuild the player.
                output.PlaybackStopped -= output_PlaybackStopped;
                if (output.PlaybackState == PlaybackState.Playing)
                {
                    output.Stop();
                }
                output.Dispose();
                output = null;                
            }

            if (waveReader != null)
            {
                waveReader.Dispose();
                waveReader = null;
            }
        }

        /**
         *  Fool proof mechanism for user during save.
         */
        public string startSaveFile(string name)
        {
            // Returns the name to save under, or null after showing a warning. Without an
            // extension the mode's extension is added, e.g. "clip" becomes "clip.wav" in LleapMode
            // and "clip.raw" otherwise. The comparison is case-sensitive, so ".WAV" is rejected.
            if (recording == true)
            {
                sendMessage("Recording in progress", "Can not save during recording.", "Warning");
                return null;
            }


            string fileName = Path.GetFileNameWithoutExtension(name); // Check & convert name

            // A bare extension such as ".wav" leaves no file name and is rejected.
            if (fileName == "")
            {
                sendMessage("Filename rejected", "Must give name to file. (File extension is optional)", "Warning");
                return null;
            }

            string fileExt = Path.GetExtension(name);
            if(((MainWindow)System.Windows.Application.Current.MainWindow)
                .ModeSelector.SelectedItem == ((MainWindow)System.Windows.Application.Current.MainWindow).LleapMode)
            {
                if (fileExt == "")
                {
                    name = fileName + ".wav";
                }
                else if (fileExt != ".wav")
                {
                    sendMessage("Filename rejected", "Filename must end in .wav", "Warning");
                    return null;
                }
            }
            else
            {
                if (fileExt == "")
                {
                    name = fileName + ".raw";
                }
                else if (fileExt != ".raw")
                {
                    sendMessage("Filename rejected", "Filename must end in .raw", "Warning");
                    return null;
                }
            }


            return name;
        }

        /// <summary>
        /// Returns a message instead of null when nothing was recorded, so the result is not always
        /// a path.
        /// </summary>
        public string getRecordingFile()
        {
            if (recordingFile != null)
            {
                return recordingFile;
            }
            return "No recording available";
        }

        /**
         *  Error message handler
         */
        private void sendMessage(string headline, string message, string type)
        {
            MessageBoxImage icon;
            MessageBoxButton but = MessageBoxButton.OK;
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


            MessageBox.Show(message, headline, but, icon);
        }

        /**
         * Parameter sourceList = list of microphones
         * 
         * Because there is no "safe way" to list and select an audio input device,
         * this function activates if the device in the list is not present when trying
         * to record or playback (windows error).
         */
        private void badRecording(System.Windows.Controls.ComboBox sourceList, NAudio.MmException exe)
        {
            // Resets state so the next recordToTemp call starts afresh. The device list is rebuilt
            // because indices may have shifted.
            recording = false;
            sourceStream.Dispose();
            if (waveWriter != null)
            {
                waveWriter.Dispose();
                waveWriter = null;
            }

            if (Recording_Broken != null)
            {
                Recording_Broken(this, null);
            }

            refresh(sourceList);

            sendMessage("ERROR: Audio Input", "Audio input device has been changed or removed \nThe output device will be reset \n" + exe.Message, "Error");
        }

        /**
         * Handels incoming data from selected audio input and writes it to a file
         */
        private void sourceStream_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (waveWriter == null)
            {
                return;
            }

            waveWriter.WriteData(e.Buffer, 0, e.BytesRecorded);
            // Flushing after each buffer keeps the file on disk up to date while the recording
            // grows.
            waveWriter.Flush();
        }

        /**
         * Reset the player to default if playback is stopped
         */
        private void output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                sendMessage("ERROR: Audio Output", "Audio output device has been changed or removed \nThe output device will be reset \n" + e.Exception.Message, "Error");
                e.Exception.Data.Clear();
            }
            // Runs at the natural end of the clip or on a device error, so the player is rebuilt
            // from the start of the file.
            stopPlaying();
            if (Playback_Stopped != null)
            {
                Playback_Stopped(this, null);
            }
            setupPlayer();
        }
    }
}
