/*
 * Converts audio files by running SoX and FFmpeg as hidden external processes, then judges each
 * result only by whether the target file exists afterwards. convertList takes a packed object
 * array and picks one conversion per item from its extension and the mode flag. Outside that mode,
 * .wav and .wma become .raw; in that mode, .raw and .wma become .wav. Every per-item method reuses
 * the caller's Process and ProcessStartInfo, writes into the output folder under the source's base
 * name, and returns 1 on failure and 0 otherwise. Status changes and button resets go to
 * MainWindow through Dispatcher.Invoke, which blocks until the UI thread has applied them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SimPad_Audio_Editor
{
    class Converter
    {
        List<conversionItem> list;

        /// <summary>
        /// Set by the constructor, then replaced by the window passed to each convertList call.
        /// </summary>
        MainWindow main;

        /// <summary>
        /// Chooses the conversion direction. It is set afresh on each convertList call.
        /// </summary>
        bool lleapMode;

        public Converter(MainWindow _main)
        {
            main = _main;
        }

        /**
         * Prepair for conversion. 
         * Read and prepair paramters. 
         * Handle error.
         */
        public void convertList(Object parameters)
        {
            // Expected order is [List<conversionItem>, output folder, MainWindow, bool]. Any other
            // order throws InvalidCastException here.
            Object[] paramList = (Object[])parameters;
            List<conversionItem> listItems = (List<conversionItem>) paramList[0];
            string outputFolder = (string)paramList[1];
            main = (MainWindow)paramList[2];
            lleapMode = (bool)paramList[3];

            // One Process and one StartInfo serve every item in turn. Each convert method
            // overwrites FileName and Arguments before it starts the tool.
            Process process = new Process();
            ProcessStartInfo task = new ProcessStartInfo();

            list = listItems;

            int failed = 0;

            task.WindowStyle = ProcessWindowStyle.Hidden;


            if (listItems.Count > 0)
            {
                foreach (var item in listItems)
                {
                    bool ok = true;

                    // Items already marked "Converted" are skipped, so running the same list again
                    // only retries items marked "File Exists", "Failed" or still unconverted.
                    if (item.status != "Converted")
                    {                    
                        // The extension match is exact and case-sensitive. ".WAV", for example,
                        // reaches default, and that item gets no status change and no message.
                        switch (item.type)
                        {
                            case (".wav"):
                                // Each break inside an if leaves the switch. An extension that is
                                // wrong for the current mode raises an error message but is not
                                // added to failed.
                                if(lleapMode)
                                {
                                    ok = false;
                                    break;
                                }
                                failed += convertWav(item, process, task, outputFolder);
                                break;
                            case (".raw"):
                                if(!lleapMode)
                                {
                                    ok = false;
                                    break;
                                }
                                failed += convertRawToWav(item, process, task, outputFolder);
                                break;
                            case (".wma"):
                                if (lleapMode)
                                {
                                    failed += convertWmaToWav(item, process, task, outputFolder);
                                }
                                else
                                {
                                    failed += convertWma(item, process, task, outputFolder);
                                }
                                break;
                            default:
                                break;
                        }
                    }                   
                    if (!ok)
                    {
                        sendMessage("ERROR: Unsupported file extension", item.name + " does not have a valid extension!", "Error");
                    }
                }
            }
            else
            {
                sendMessage("Empty list", "No files are selected for conversion.", "Information");
            }

            // failed is the sum of the per-item returns, so it counts only tools that ran or were
            // expected to produce a file and left no target behind.
            if (failed > 0)
            {
                sendMessage(" WARNING!", failed + " file(s) could not be converted.", "Warning");
            }

            // Runs after every item, and also for an empty list, so the buttons come back in both
            // cases.
            main.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    main.converterSetButton();
                }));            
        }

        /// <summary>
        /// Produces 16 kHz, 16-bit, mono, little-endian raw audio. For example, a.wav with output
        /// folder D:\out gives D:\out\a.raw.
        /// </summary>
        private int convertWav(conversionItem item, Process process, ProcessStartInfo task, string outputFolder)
        {
            int failed = 0;
            setListStatus(item, "Converting");

            string from = item.file;
            
            string to = String.Format("{0}\\{1}.raw", outputFolder, Path.GetFileNameWithoutExtension(from));
            task.FileName = "SoX\\sox.exe";
            task.Arguments = String.Format("\"{0}\" -r 16k -b 16 -c 1 --endian little \"{1}\"", from, to);

            // An existing target is never overwritten: the item is marked "File Exists" and counts
            // as no failure, and SoX is not started.
            if (File.Exists(to))
            {
                setListStatus(item, "File Exists");
                return failed;
            }

            process.StartInfo = task;
            process.Start();
            process.WaitForExit();
            process.Close();

            // The exit code is not read; the presence of the target file alone decides between
            // "Failed" and "Converted".
            if (!File.Exists(to))
            {
                failed += 1;
                setListStatus(item, "Failed");
            }
            else
            {
                setListStatus(item, "Converted");
            }

            return failed;
        }

        /// <summary>
        /// Reverses convertWav, writing a .wav with the source's base name. It follows the same
        /// existing-target and success rules.
        /// </summary>
        private int convertRawToWav(conversionItem item, Process process, ProcessStartInfo task, string outputFolder)
        {
            int failed = 0;
            setListStatus(item, "Converting");

            string from = item.file;

            string to = String.Format("{0}\\{1}.wav", outputFolder, Path.GetFileNameWithoutExtension(from));

            task.FileName = "SoX\\sox.exe";
            // Raw data has no header, so the format options come before the input file to describe
            // it; -e signed-integer marks the samples as signed.
            task.Arguments = String.Format("-r 16k -b 16 -e signed-integer -c 1 --endian little \"{0}\" \"{1}\"", from, to);

            if (File.Exists(to))
            {
                setListStatus(item, "File Exists");
                return failed;
            }

            process.StartInfo = task;
            process.Start();
            process.WaitForExit();
            process.Close();

            if (!File.Exists(to))
            {
                failed += 1;
                setListStatus(item, "Failed");
            }
            else
            {
                setListStatus(item, "Converted");
            }

            return failed;
        }

        /**
         *  Converts a single wma file to 16k signed, mono, little-endian raw format.
         *  Uses 2 programs: FFmpeg for conversion from .wma to .wav, and
         *                   SoX for conversion from .wav to .raw.
         */
        private int convertWma(conversionItem item, Process process, ProcessStartInfo task, string outputFolder)
        {
            int failed = 0;

            setListStatus(item, "Converting");

            string from = item.file;

            // The trailing underscore keeps the intermediate wave apart from any same-named .wav,
            // e.g. a.wma gives a_.wav, which is deleted afterwards. -y overwrites one left over from
            // an earlier run, as FFmpeg would otherwise wait for an answer in the hidden window.
            string tempOut = String.Format("{0}\\{1}_.wav", outputFolder, Path.GetFileNameWithoutExtension(from));

            task.FileName = "FFmpeg\\ffmpeg.exe";
            task.Arguments = String.Format("-y -i \"{0}\" \"{1}\"", from, tempOut);

            process.StartInfo = task;
            process.Start();

            process.WaitForExit();

            process.Close();


            // The final .raw takes the source's base name without the underscore.
            string to = String.Format("{0}\\{1}.raw", outputFolder, Path.GetFileNameWithoutExtension(from));

            task.FileName = "SoX\\sox.exe";
            task.Arguments = String.Format("\"{0}\" -r 16k -b 16 -c 1 --endian little \"{1}\"", tempOut, to);

            // FFmpeg has already run at this point, so its temporary wave is removed even when the
            // existing target makes SoX unnecessary.
            if (File.Exists(to))
            {
                setListStatus(item, "File Exists");
                try
                {
                    File.Delete(tempOut);
                }
                catch (IOException)
                {
                    sendMessage("ERROR: IOException", "Temporary file could not be deleted.", "Error");
                }
                
                if (!File.Exists(to))
                {
                    failed += 1;
                    setListStatus(item, "Failed");
                }

                return failed;
            }

            process.StartInfo = task;
            process.Start();

            process.WaitForExit();

            process.Close();

            // The temporary wave is removed whether or not SoX succeeded. File.Delete raises no
            // error for a missing file, so a failed FFmpeg step still ends in "Failed" below.
            try
            {
                File.Delete(tempOut);
            }
            catch (IOException)
            {
                sendMessage("ERROR: IOException", "Temporary file could not be deleted.", "Error");
            }
            

            if (!File.Exists(to))
            {
                failed += 1;
                setListStatus(item, "Failed");
            }
            else
            {
                setListStatus(item, "Converted");
            }

            return failed;
        }

        /// <summary>
        /// Needs only FFmpeg. The target is checked before start, which is why no -y is needed
        /// here.
        /// </summary>
        private int convertWmaToWav(conversionItem item, Process process, ProcessStartInfo task, string outputFolder)
        {
            int failed = 0;
            setListStatus(item, "Converting");

            string from = item.file;

            string to = String.Format("{0}\\{1}.wav", outputFolder, Path.GetFileNameWithoutExtension(from));

            task.FileName = "FFmpeg\\ffmpeg.exe";
            task.Arguments = String.Format("-i \"{0}\" \"{1}\"", from, to);

            if (File.Exists(to))
            {
                setListStatus(item, "File Exists");
                return failed;
            }

            process.StartInfo = task;
            process.Start();
            process.WaitForExit();
            process.Close();

            if (!File.Exists(to))
            {
                failed += 1;
                setListStatus(item, "Failed");
            }
            else
            {
                setListStatus(item, "Converted");
            }

            return failed;
        }

        /// <summary>
        /// Expects [temp wave path, target path]. The source is deleted after a successful
        /// conversion. If the target already exists, nothing is done and the button is not reset.
        /// </summary>
        public void convertRecording(Object parameters)
        {
            Object[] paramList = (Object[])parameters;
            string from = (string)paramList[0];
            string to = (string)paramList[1];

            // Builds its own process objects, separate from any convertList run.
            Process process = new Process();
            ProcessStartInfo task = new ProcessStartInfo();
            task.WindowStyle = ProcessWindowStyle.Hidden;
            task.FileName = "SoX\\sox.exe";
           

            task.Arguments = String.Format("\"{0}\" -r 16k -b 16 -c 1 --endian little \"{1}\"", from, to);

            if (File.Exists(to))
            {
                return;
            }           
            
            process.StartInfo = task;
            process.Start();

            process.WaitForExit();

            process.Close();

            // A target SoX could not write, e.g. in a missing folder, keeps the recording and
            // brings the buttons back with the status unchanged.
            if (!File.Exists(to))
            {
                sendMessage("ERROR: Conversion", to + " could not be saved.", "Error");
                main.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    delegate
                    {
                        main.converterSetButton();
                    }));
                return;
            }

            try
            {
                // The recording is deleted only once the converted target is known to exist.
                File.Delete(from);
            }
            catch (IOException)
            {
                sendMessage("ERROR: IOException", "Temporary file could not be deleted.", "Error");
            }


            // The status text given here shows that the recording was saved and playback is off.
            main.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    main.converterSetButton("Ready to Record to .raw format.\nPlayback disabled because there is no recording.\nFile saved to Output folder.");
                }));
        }

        /// <summary>
        /// Cuts the string from its last backslash onward. "C:\a\b.wav" gives "C:\a" and "C:\a\"
        /// gives "C:\a". A string with no backslash, or one whose only backslash is at index 0,
        /// comes back unchanged.
        /// </summary>
        public string pathWithoutFile(string path)
        {
            int length = path.Length;
            int i;
            for (i = length - 1; i > 0; i--)
            {
                if (path[i] == '\\')
                {
                    path = path.Remove(i, length - i);
                    break;
                }
            }
            return path;
        }

        /// <summary>
        /// The item is changed on the calling thread, then the window is asked on its own thread to
        /// show the change. Invoke waits for that, so statuses appear in order.
        /// </summary>
        public void setListStatus(conversionItem item, string status)
        {
            item.status = status;

            main.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    main.converterSetStatus(item);
                }));
        }


        /**
         *  Error message handler
         */
        private void sendMessage(string headline, string message, string type)
        {
            // Maps the type text to an icon, and unknown text shows none. MessageBox.Show blocks
            // the calling thread until the user dismisses it, so a running conversion pauses at
            // each message.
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
    }
}
