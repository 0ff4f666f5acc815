/*
 * Backs up or restores datasets from command-line flags and returns 1 on success or a negative
 * number on failure. Save delegates straight to the backup helper. The one-argument Restore builds
 * a dataset-management engine, then registers and links every cloud dataset locally. It restores
 * each dataset through the private two-argument overload, which moves the fetched backup to a
 * folder named from its date and identifier.
 */
using Overdrive.Proxy.DataSourceManagement;
using System;
using System.IO;

namespace Overdrive.Proxy.Backup
{
    public class Engine : BaseEngine
    {
        public IBackupHelper backup;

        public Engine(IBackupHelper bckUp, Sage.Data.Exchange.Model.IServiceProvider sp) : base("Backup", sp) { backup = bckUp; }

        public override int Run(string[] args)
        {

            // Flags here are matched case-sensitively, and args[1] must hold the dataset
            // identifier for --save or the target folder for --restore.
            switch (args[0])
            {
                case "--save":
                    return Save(args[1]);
                case "--restore":
                    return Restore(args[1]);
                    
                default:
                    return -1;

            }
        }

        public int Save(string id)
        {
            try {
                backup.Save(id);
                TraceInformation(String.Format("Successed to save data for dataset '{0}'", id), id);
                return 1;
            }
            catch (Exception e )
            {

                TraceError(String.Format("Failed to save data for dataset '{0}': {1}", id, e.Message), id);
                return -1;
            }
        }
        private int Restore(string id, string target)
        {
            try
            {
                string srcTarget;
                long binDate;
                backup.Restore(id, out srcTarget, out binDate);
                // The destination is the binary date followed by the id: for binDate 123 and id
                // "abc" it is "<target>/123abc". Directory.Move throws if that folder already
                // exists, and that dataset then returns -1.
                Directory.Move(srcTarget,Path.Combine( target, binDate.ToString() + id));
                TraceInformation(String.Format("Successed to restore data for dataset '{0}'", id), id);
                return 1;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to restore data for dataset '{0}': {1}", id, e.Message), id);
                return -1;
            }
        }
        public int Restore(string target) { 

            try
            {
                // CreateDirectory does nothing when the folder already exists and creates any
                // parent folders it needs.
                Directory.CreateDirectory(target);
                int res = (int)ErrorCode.Success;
                DataSourceManagement.Engine ds = (new DataSourceManagement.EngineFactory().CreateEngine()) as DataSourceManagement.Engine;
                // Errors from Create or Link are not caught per dataset, so they end the loop and
                // the outer catch returns -1; failures of the per-dataset Restore are only summed.
                foreach (var cds in ds.datasource.CloudDataSets())
                {
                    // Add the cloud data set to the local list of data sets "just in case"
                    ds.datasource.Create(new Sage.Data.Exchange.FrAdapter.DataSource() { Identifier = cds.Metadata.GlobalIdentifier, Name = cds.Name });
                    string id = cds.Metadata.GlobalIdentifier;
                    ds.Link(id);
                    int err = Restore(id, target);
                    if (err < 0)
                    {
                        // Failures are summed. Two failed datasets give -2, and any success leaves the
                        // result unchanged; with no failure the result is 1, as for the other commands.
                        res += err;
                    }
                }
                return res < 0 ? res : 1;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to restore data into '{0}': {1}", target, e.Message), "No data set");
                return -1;
            }
        }

    }


}
