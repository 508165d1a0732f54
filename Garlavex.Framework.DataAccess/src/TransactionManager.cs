/*
 * Coordinates a two-phase XA transaction across several registered data managers, each taking part
 * as its own branch with a GUID-based identifier. Register managers with AddDataManager, then call
 * XAStart, then either XACommit or XARollback. Each TransactionCommand records which XA statement
 * last succeeded, and XARollback reads this to choose the statements needed to undo that branch.
 */
using System;
using System.Collections.Generic;

namespace Garlavex.Framework.DataAccess
{
    public class TransactionManager
    {
        /// <summary>
        /// One entry per registered manager, kept in registration order, which is the order
        /// statements are sent.
        /// </summary>
        private List<TransactionCommand> _transactionCommands = new List<TransactionCommand>();

        public void AddDataManager(DataManager dataManager)
        {
            var transactionCommand = new TransactionCommand();
            transactionCommand.DM = dataManager;
            transactionCommand.XID = null;
            transactionCommand.Step = null;

            _transactionCommands.Add(transactionCommand);
        }
        public void XAStart()
        {
            foreach (TransactionCommand transactionCommand in _transactionCommands)
            {
                transactionCommand.XID = Guid.NewGuid().ToString();

                // Autocommit is turned off before the branch is started on this connection.
                transactionCommand.DM.AutoCommit = false;

                transactionCommand.DM.IData.ExecuteNonQuery(string.Format("XA START 'Qmx{0}';"
           , transactionCommand.XID));

                // Step is set only after the statement returns, so on an exception it still shows
                // the last phase that completed.
                transactionCommand.Step = 0;
            }
        }
        /// <summary>
        /// Runs three separate passes so that every branch is ended before any is prepared, and
        /// every branch is prepared before any is committed.
        /// </summary>
        public void XACommit()
        {
            foreach (TransactionCommand transactionCommand in _transactionCommands)
            {
                transactionCommand.DM.IData.ExecuteNonQuery(string.Format("XA END 'Qmx{0}';"
       , transactionCommand.XID));

                transactionCommand.Step = 1;
            }

            foreach (TransactionCommand transactionCommand in _transactionCommands)
            {

                transactionCommand.DM.IData.ExecuteNonQuery(string.Format("XA PREPARE 'Qmx{0}';"
       , transactionCommand.XID));

                transactionCommand.Step = 2;
            }

            foreach (TransactionCommand transactionCommand in _transactionCommands)
            {
                // Autocommit is restored before the final commit of each branch.
                transactionCommand.DM.AutoCommit = true;
                transactionCommand.DM.IData.ExecuteNonQuery(string.Format("XA COMMIT 'Qmx{0}';"
                    , transactionCommand.XID));

                transactionCommand.Step = null;
            }
        }
        public void XARollback()
        {
            foreach (TransactionCommand transactionCommand in _transactionCommands)
            {
                try
                {
                    transactionCommand.DM.AutoCommit = true;
                    // A null Step means the branch was never started or has already been
                    // committed, so nothing is sent.
                    if (transactionCommand.Step != null )
                    {
                        if (transactionCommand.Step == 0)
                        {
                            // A branch that was only started has to be ended and prepared before
                            // it can be rolled back.
                            transactionCommand.DM.IData.ExecuteNonQuery(string.Format("XA END 'Qmx{0}';XA PREPARE 'Qmx{0}';XA ROLLBACK 'Qmx{0}';"
                        , transactionCommand.XID));

                        }
                        else if (transactionCommand.Step == 1)
                        {
                            transactionCommand.DM.IData.ExecuteNonQuery(string.Format("XA PREPARE 'Qmx{0}';XA ROLLBACK 'Qmx{0}';"
       , transactionCommand.XID));

                        }
                        else if (transactionCommand.Step == 2)
                        {
                            transactionCommand.DM.IData.ExecuteNonQuery(string.Format("XA ROLLBACK 'Qmx{0}';",
                                transactionCommand.XID));
                        }
                    }
                }
                catch
                {

                }
                finally
                {
                    // Step is cleared even when the statement fails, so calling this again sends
                    // nothing for this member.
                    transactionCommand.Step = null;
                }

            }
        }
    }

    class TransactionCommand
    {
        public DataManager DM { get; set; }
        public string XID { get; set; }
        /// <summary>
        /// Null means inactive, 0 means started, 1 means ended and 2 means prepared.
        /// </summary>
        public int? Step { get; set; }
    }

}
