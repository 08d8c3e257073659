/*
 * Pushes the item values of Environment to the controller behind Connection and confirms them by
 * reading them back. WriteEnvironmentToFSC first rejects a version mismatch. It then reads the
 * current values of persistent items and of the items their rules reference, and selects writable
 * items whose values differ. It writes them through WriteWithReadback, writes that pass's failures
 * once more, and lets the user retry, undo or continue; undo writes back the saved original
 * values. User choices come through InteractionRequired as an option index, and the three events
 * are raised without null checks, so handlers must be attached before writing.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace BelviLia
{
    public class FSCEnvironmentWriter
    {
        /// <summary>
        /// Holds the new values to write; failed names are also looked up here to build retry
        /// lists, and its ItemDef must share the connection's version.
        /// </summary>
        public FSCItemEnvironment Environment;
        public FSCConnection Connection;

        /// <summary>
        /// Raised directly without a null check, so raising it with no subscriber throws
        /// NullReferenceException; the same holds for the other two events.
        /// </summary>
        public event ProgressReportCallback ProgressMade;
        public event InteractionRequestCallback InteractionRequired;
        public event StatusMessageCallback NewOperationName;

        /// <summary>
        /// Write in two phases:
        ///		1. Perform the entire write with the currently selected items, then read them back
        ///		to check which ones failed.
        ///		
        ///		2. If the user wants to undo the result of the write at this point, roll back all the
        ///		changes in a point-wise manner.  I.e. just write back in the previous values of the affected
        ///		items.
        /// </summary>
        public void WriteEnvironmentToFSC()
        {
            FSCItemDef def = Environment.ItemDef;
            Dictionary<string, bool> persistent = new Dictionary<string, bool>();

            // Compares Version, while the message shows ReleaseName for both sides.
            if (def.Version != Connection.ItemDef.Version)
            {
                throw new FSCConnectionException(
                    String.Format("Can't write items of version {0} to FSC version {1}",
                        def.ReleaseName, Connection.ItemDef.ReleaseName)
                    );
            }

            //these all the variables that are referenced in any
            //rule computations.  This data will be requested
            //from the FSC
            foreach (FSCItem f in def.GetAllItems())
            {
                if (f.Persistent)
                {
                    // The dictionary serves as a set, so a name referenced by several rules is
                    // requested only once.
                    persistent[f.Name] = true;
                    foreach (String s in f.Rule.GetReferencedItems())
                    {
                        persistent[s] = true;
                    }
                }
            }
            NewOperationName("Reading current FSC data");

            // Only the names gathered above are read, so original holds persistent items and rule
            // inputs, not the whole definition.
            FSCItemEnvironment original =
                FSCOp.ReadEnvironmentFromFSC(
                    persistent.Keys,
                    this.Connection,
                    this.ProgressMade);

            //Find the original persistent values, for use in the case
            //something doesn't get written and needs to be reset
            FSCItemEnvironment originalPersistent = new FSCItemEnvironment(def);
            foreach (FSCItem f in original.GetAllItems())
            {
                // Items read only because a rule references them are left out of the backup unless
                // they are persistent themselves.
                if (f.Persistent)
                {
                    // The result of Copy is kept here, apart from original, which is itself
                    // updated with the new values further down.
                    originalPersistent.PutItem(f.Copy());
                }
            }

            List<FSCItem> toWrite = new List<FSCItem>();
            foreach (FSCItem f in this.Environment.GetAllItems())
            {
                // NoWrite items and items equal to their backup value are skipped; for example, an
                // item whose environment value is 3 and whose controller value was 3 is not sent.
                if (!f.NoWrite && !f.Equals(originalPersistent.GetItem(f.Name)))
                {
                    toWrite.Add(f);
                }
            }

            List<FSCItem> timeWrites = new List<FSCItem>();
            List<FSCItem> nonTimeWrites = new List<FSCItem>();
            int result = 0;
            // Repeats only when the security prompt answer is option 1; each pass rebuilds
            // nonTimeWrites from toWrite.
            do
            {
                nonTimeWrites.Clear();

                timeWrites.Clear();
                result = 0;
                Dictionary<string, bool> alreadySeen = new Dictionary<string, bool>();

                foreach (FSCItem f in toWrite)
                {
                    if (!alreadySeen.ContainsKey(f.Name))
                        nonTimeWrites.Add(f);
                }

                if (timeWrites.Count > 0)
                {
                    List<string> timeVarNames = new List<string>();
                    foreach (FSCItem f in timeWrites)
                    {
                    }

                    result =
                        this.InteractionRequired(
                        "Insufficient security level",
                        "The security level on the D4A is not high enough to write the following items.  " +
                            "They will not be written successfully.\n" +
                            String.Join("\n", timeVarNames.ToArray()),
                        new[] { "&Cancel write attempt", "Check security level &again", "&Skip these items" },
                        1
                        );
                    // Option 0 cancels the whole write before anything is sent.
                    if (result == 0)
                        return;
                }

            } while (result == 1);

            original.PutItems(nonTimeWrites, FSCOp.NullProgressCallback);
            // Snapshot of the first full write set, taken before nonTimeWrites is replaced on
            // retry or cleared for the restore, so an undo covers every item of the first attempt.
            List<FSCItem> allWrites = new List<FSCItem>(nonTimeWrites);

            Exception exception = null;
            List<string> failures = new List<string>();
            Exception exceptionReset = null;
            List<string> failuresReset = new List<string>();
            bool retry;
            bool restoreAttempted = false;
            do
            {
                retry = false;
                restoreAttempted = false;
                // Errors come back through the out parameter rather than being thrown, so the
                // prompt below also handles exceptions.
                WriteWithReadback(nonTimeWrites, out exception, out failures);

                // Pauses four seconds before the failed items are written a second time.
                Thread.Sleep(4000);

                // Each failed name is looked up in Environment and the result is written
                // again. Only failures from this second pass are shown to the user.
                List<FSCItem> failureReset = new List<FSCItem>();
                foreach (String s in failures)
                {
                    FSCItem failedItem = Environment.GetItem(s);
                    failureReset.Add(failedItem);
                }

                WriteWithReadback(failureReset, out exceptionReset, out failuresReset);

                // Names that failed in the first pass but read back correctly in the second pass
                // do not lead to a prompt.
                if (exception != null || exceptionReset != null || failuresReset.Count > 0)
                {
                    // Defaults to the Ignore index, so when every remaining failure is one of the
                    // excluded names the method returns without a prompt; for example,
                    // failuresReset ["eVsNumberOfTanks"] leaves problems empty and iresult at 2.
                    int iresult = 2;
                    string[] choices = new string[] { "Try Writing These Items &Again", "&Undo The Entire Write", "&Ignore And Continue" };
                    string[] choices1 = new string[] { "OK" };

                    if (exception != null || exceptionReset != null)
                    {
                        iresult = this.InteractionRequired(
                            "Error while writing",
                            "An error was encounted while writing to the BMU.",
                            choices,
                            0
                            );
                    }
                    else if (failuresReset.Count > 0)
                    {
                        List<string> problems = new List<string>();
                        foreach (String s in failuresReset)
                        {
                            // These names never go into problems. Every other name is listed.
                            switch (s)
                            {
                                case "eVvdAINVolts":
                                case "eVvdVINVolts":
                            case "eVsDelivery11HourMin":
                            case "eVsNumberOfTanks":
                            case "eVsTANK1Type":
                            case "eVsTANK2Type":
                            case "eVdTANK1FullDepth":
                            case "eVdTANK2FullDepth":
                            case "eVdLastConsumptionDate":
                            case "eVvdCodeVersion":
                                continue;
                            default:
                                break;
                            }
                            problems.Add(s);
                        }

                        if (problems.Count > 0)
                        {
                            iresult = this.InteractionRequired(
                                "Some items not written successfully",
                                "The following items failed to write successfully.\n" + String.Join("\n", problems.ToArray()),
                                choices,
                                0
                                );
                        }
                    }

                    // Returned values are taken as indexes into choices: 0 retries, 1 undoes,
                    // anything else returns with the written values left in place.
                    if (iresult == 0)
                    {
                        // After an exception the failure lists may be incomplete, so nonTimeWrites
                        // is kept and the whole previous set is written again.
                        if (exception == null && exceptionReset == null)
                        {
                            List<FSCItem> nextToWrite = new List<FSCItem>();
                            foreach (String s in failuresReset)
                            {
                                FSCItem failedItem = Environment.GetItem(s);
                                nextToWrite.Add(failedItem);
                            }
                            nonTimeWrites = nextToWrite;
                        }
                        retry = true;
                    }
                    else if (iresult == 1)
                    {
                        // Leaves the loop with retry false and starts the restore loop below.
                        restoreAttempted = true;
                    }
                    else
                    {
                        return;
                    }
                }
            } while (retry);


            // Collects the names of all written items that are not in the final failures, meaning the
            // items that did reach the controller. These are the ones an undo has to put back.
            List<string> toRestore = new List<string>();
            foreach (FSCItem written in allWrites)
            {
                if (failuresReset.IndexOf(written.Name) == -1)
                    toRestore.Add(written.Name);
            }

            // Each restore pass writes the original values of the items still pending. After a pass
            // without an exception, toRestore is replaced by this pass's failures, so "Yes" retries
            // only those items.
            while (restoreAttempted)
            {
                restoreAttempted = false;

                // nonTimeWrites is reused to hold the backup values of the pending names.
                nonTimeWrites.Clear();
                nonTimeWrites.AddRange(
                    originalPersistent.GetItems(toRestore, FSCOp.NullProgressCallback)
                    );

                NewOperationName("Restoring original data");
                List<string> restoreFailures;
                WriteWithReadback(nonTimeWrites, out exception, out restoreFailures);
                // After an exception toRestore is kept, so the next pass retries the whole pending
                // set.
                if (exception == null)
                    toRestore = restoreFailures;
                if (exception != null || toRestore.Count > 0)
                {
                    // Index 0 is Yes; any other answer ends the loop with the items still
                    // unrestored.
                    int ires = 0;
                    string[] choices = new string[] { "&Yes", "&No" };
                    if (exception != null)
                        ires =
                            this.InteractionRequired(
                                "Error while restoring",
                                "An error was encountered while restoring the backup file.  Would you like to try again?",
                                choices,
                                0
                                );
                    else if (toRestore.Count > 0)
                        ires =
                            this.InteractionRequired(
                                "Some items not restored successfully",
                                "The following items failed to restore successfully.  Would you like to try again?\n" +
                                    String.Join("\n", toRestore.ToArray()),
                                choices,
                                0
                                );

                    if (ires == 0)
                    {
                        restoreAttempted = true;
                    }
                }
                else
                {
                    // Shown once a pass has no exception and no failures; restoreAttempted stays
                    // false, so the loop ends.
                    this.InteractionRequired(
                                "Restore complete",
                                "Restore completed successfully",
                                new string[] { "&OK" },
                                0
                                );
                }
            }
        }

        /// <summary>
        /// Writes the list, reads the same names back and reports by name each item whose read
        /// value differs; writing A=5 and B=7 and reading back A=5 and B=6 gives failedWrites
        /// ["B"]. Any exception from writing or reading is caught and returned in writeException,
        /// with failedWrites holding only names compared before it.
        /// </summary>
        private void WriteWithReadback(List<FSCItem> toWrite, out Exception writeException, out List<string> failedWrites)
        {
            failedWrites = new List<string>();
            writeException = null;
            try
            {
                NewOperationName("Writing new data to FSC");
                this.Connection.PutItems(toWrite, this.ProgressMade);
                List<String> toWriteNames = new List<string>();
                Dictionary<string, FSCItem> expected = new Dictionary<string, FSCItem>();
                foreach (FSCItem item in toWrite)
                {
                    toWriteNames.Add(item.Name);
                    // If toWrite holds a name twice, the later item becomes the expected value.
                    expected[item.Name] = item;
                }

                NewOperationName("Checking for successful write");
                // Items read back are matched by name, so their order need not follow toWrite; a
                // name missing from expected throws KeyNotFoundException, which the catch returns.
                foreach (FSCItem item in Connection.GetItems(toWriteNames, ProgressMade))
                {
                    if (!item.Equals(expected[item.Name]))
                    {
                        failedWrites.Add(item.Name);
                    }
                }
            }
            catch (Exception e)
            {
                writeException = e;
            }
        }

        private delegate List<FSCItem> RuleVariableOverrider(FSCItemEnvironment env);

        private Dictionary<int, RuleVariableOverrider> ruleOverrides = new Dictionary<int, RuleVariableOverrider>();
    }
}
