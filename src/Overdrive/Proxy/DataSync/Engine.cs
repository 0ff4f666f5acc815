/*
 * Runs data synchronisation commands from command-line flags: push data, pull verbs into a result
 * folder, record a verb's result, and soft or hard reset a dataset. Run lowercases the flag,
 * dispatches to one private wrapper per command and returns that wrapper's code. Each wrapper
 * calls the sync helper, traces the outcome and maps an exception to a command-specific ErrorCode.
 * Pulling verbs also keeps a marker file in the result folder whose name, InProgress, Done or
 * Error, records the pull's state.
 */
using Overdrive.Proxy.Authentication;
using System;
using System.IO;

namespace Overdrive.Proxy.DataSync
{
    /// <summary>
    /// Dispatches the DataSync verbs. Run returns the verb's error code: 0 on success, else the
    /// ErrorCode of the command that failed.
    /// </summary>
    class Engine : BaseEngine
    {
        public IDatasyncHelper datasync;

        public Engine(IDatasyncHelper dsync, Sage.Data.Exchange.Model.IServiceProvider sp) : base("DataSync", sp) { datasync = dsync; }

        public override int Run(string[] args)
        {
            // Lowercasing makes the flags case-insensitive. The commands read one to three more
            // arguments; for example, "--verbresult ds1 v7 state1" passes the dataset, the verb id
            // and the state.
            args[0]= args[0].ToLower();
            int result;
            switch (args[0])
            {
                case "-d":
                case "--data":
                    result = PushData(args[1]);
                    break;
                case "--verbs":
                    result = PullVerbs(args[1],args[2]);
                    break;
                case "--verbresult":
                    result = UpdateVerbResult(args[1], args[2], args[3]);
                    break;
                case "--reset":
                    result = Reset(args[1]);
                    break;
                case "--hard_reset":
                    result = HardReset(args[1]);
                    break;
                default:
                    // An unknown flag throws instead of returning a code, so the caller must
                    // handle ArgumentException.
                    throw new ArgumentException("Unknown command: " + args[0]);
            }
            return result;
        }

        /// <summary>
        /// Every exception, including the one raised when no row matches the verb id, is reported
        /// as VerbUpdateVerbResultFailed.
        /// </summary>
        private int UpdateVerbResult(string dataSet, string verbId, string state)
        {
            try
            {
                datasync.UpdateVerbResult(dataSet, verbId, state);
                TraceInformation(String.Format("Successed to update verb '{0}' status '{1}' for dataset '{2}'", verbId, state, dataSet), dataSet);
                return (int)ErrorCode.Success;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to update verb '{0}' status '{1}' for dataset '{2}': {3}", verbId, state, dataSet, e.Message), dataSet);
                return (int)ErrorCode.VerbUpdateVerbResultFailed;
            }
        }
        private int PullVerbs(string dataSet, string sPathResultFolder)
        {
            // The path starts empty so the catch can tell whether the InProgress marker was ever
            // created; a failure before that point, such as an empty folder path, skips the
            // rename.
            string stateFile = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(sPathResultFolder))
                {
                    throw new Exception("The path for the folder's results is not defined.");
                }

                // Any earlier result folder is deleted with its contents, so no marker from a
                // previous run can remain.
                if (Directory.Exists(sPathResultFolder))
                {
                    Directory.Delete(sPathResultFolder, true);
                }

                DirectoryInfo parentFolder = Directory.GetParent(sPathResultFolder);
                if (!Directory.Exists(parentFolder.FullName))
                {
                    Directory.CreateDirectory(parentFolder.FullName);
                }

                Directory.CreateDirectory(sPathResultFolder);
                stateFile = Path.Combine(sPathResultFolder, "InProgress");
                // Close releases the handle returned by File.Create, which File.Move below needs
                // in order to rename the file.
                File.Create(stateFile).Close();

                datasync.PullVerbs(dataSet);

                string sPathDoneFile = Path.Combine(sPathResultFolder, "Done");
                // Renaming instead of creating keeps a single marker in the folder: for folder
                // "out", the file goes from out/InProgress to out/Done.
                File.Move(stateFile, sPathDoneFile);
                TraceInformation(String.Format("Successed to pull verbs data for dataset '{0}'", dataSet), dataSet);
                return (int) ErrorCode.Success;
            }
            catch (Exception e)
            {
                // If the state file created, update the file state to "Error"
                if (!string.IsNullOrEmpty(stateFile) && File.Exists(stateFile))
                {
                    // On failure out/InProgress becomes out/Error; if this rename itself throws,
                    // the exception leaves the method untraced.
                    string sPathErrorFile = Path.Combine(sPathResultFolder, "Error");
                    File.Move(stateFile, sPathErrorFile);
                }
                TraceError(String.Format("Failed to pull verbs data for dataset '{0}' : {1}", dataSet, e.Message), dataSet);
                return (int)ErrorCode.VerbPullDataFailed;
            }
        }

        /// <summary>
        /// Any exception from the push, including the AggregateException raised by the helper's
        /// Wait, becomes VerbPushDataFailed.
        /// </summary>
        private int PushData(string id)
        {
            try
            {
                datasync.PushData(id);
                TraceInformation(String.Format("Successed to push data for dataset '{0}'", id), id);
                return (int)ErrorCode.Success;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to push data for dataset '{0}': {1}", id, e.Message), id);
                return (int)ErrorCode.VerbPushDataFailed;
            }
        }

        private int Reset(string id)
        {
            try
            {
                datasync.Reset(id);
                TraceInformation(String.Format("Successed to reset dataset '{0}'", id), id);
                return (int)ErrorCode.Success;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to reset dataset '{0}': {1}", id, e.Message), id);
                return (int)ErrorCode.VerbResetFailed;
            }
        }

        private int HardReset(string id)
        {
            try
            {
                datasync.HardReset(id);
                TraceInformation(String.Format("Successed to hardreset dataset '{0}'", id), id);
                return (int)ErrorCode.Success;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to hardreset dataset '{0}': {1}", id, e.Message), id);
                return (int)ErrorCode.VerbHardResetFailed;
            }
        }
    }
}
