/*
 * Drives Autosys jobs on a remote host over SSH. Each operation builds a shell command, runs it as
 * the job owner through dzdo and su, and reads job state back by parsing autorep output. The
 * single-job static methods first copy server, user and password into shared static fields, which
 * ExecuteJobDzDo and GetJobStatus read, so those fields must be set before either helper runs, and
 * overlapping calls share them. A sendevent is followed either by a polling loop that calls
 * GetJobStatus until a target state or a time limit, or by one read through checkRunStatus. Errors
 * mostly go to message boxes or JobErrorDetails rather than being thrown.
 */
namespace AutosysJobRunUtility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using Renci.SshNet;
    using System.Text.RegularExpressions;
    using System.Threading;
   
  
    public class BusinessFunction
    {
        /// <summary>
        /// Holds the array last returned by MultiplecheckStatusFunction; null until that method has
        /// run once on this instance.
        /// </summary>
        public string[] MultiplecheckStatus = null;
        /// <summary>
        /// Builds up during MultiplecheckStatusFunction as "|"-separated statuses before being
        /// split into MultiplecheckStatus.
        /// </summary>
        public string status  = string.Empty;
        #region ExecuteJob

        /// <summary>
        /// Static fields are shared by all calls. Each public static entry point writes them, and
        /// the wait methods write them only for non-empty arguments. ExecuteJobDzDo and
        /// GetJobStatus read them, and Password is also echoed into dzdo -S.
        /// </summary>
        private static string Server = string.Empty;
        private static string UserName = string.Empty;
        private static string Password = string.Empty;

        /// <summary>
        /// Runs the command on the job, then waits until the job leaves RU. If the command fails,
        /// returns at once with Status "Unknown" and its error in JobErrorDetails.
        /// </summary>
        public static JobDetails ExecuteJobAndGetStatus(JobDetails job, string autosysServer, string user, string password, string owner, string command)
        {
            try
            {
                // These assignments must come before ExecuteJobDzDo and FSJWaitForStatus, because
                // both read the static fields rather than taking the credentials as arguments.
                Server = autosysServer;
                UserName = user;
                Password = password;
                job.JobErrorDetails = ExecuteJobDzDo(job.JobName, owner, command);
                if (job.JobErrorDetails != null)
                {
                    job.Status = "Unknown";
                    return job;
                }
            }
            catch (Exception e)
            {
                // If anything in the try throws, the message is shown and control still falls
                // through to polling.
                MessageBox.Show(e.Message);
            }
            // The same job instance is updated in place and returned.
            return FSJWaitForStatus(job, owner);
        }

        /// <summary>
        /// Returns the first line for sudo/su account errors, the full stderr for other errors, and
        /// null when the command succeeds. Exceptions are not thrown; their message's first line is
        /// returned.
        /// </summary>
        private static string ExecuteJobDzDo(string jobName, string owner, string command)
        {
            try
            {
                // Up to three runs. For example, if the first run writes to stderr and the second
                // does not, the loop stops after two runs and about 10 seconds of sleeping.
                int attemptCount = 3;
                // The quoted job name is appended after the given command, so callers pass a
                // command ending in the option that takes the name, such as "sendevent -E
                // JOB_ON_HOLD -J ".
                string cmd = string.Format("{0} {1}", command, ShellQuote(jobName));
                // The whole command is quoted as one argument to su -c. The password is piped on
                // stdin because dzdo -S reads it from there.
                string cmdArgs = string.Format("echo {0} | dzdo -S su - {1} -c {2}", ShellQuote(Password), ShellQuote(owner), ShellQuote(cmd));

                using (var ssh = new SshClient(Server, UserName, Password))
                {

                    ssh.Connect();

                    try
                    {
                        SshCommand cmdOutput;

                        do
                        {
                            // The sleep comes before every attempt, including the first, so even a
                            // run that succeeds at once takes at least 5 seconds.
                            Thread.Sleep(5000);
                            cmdOutput = ssh.RunCommand(cmdArgs);
                            attemptCount = attemptCount - 1;
                        }
                        while (attemptCount > 0 && !string.IsNullOrEmpty(cmdOutput.Error));

                        // Only the stderr of the last attempt is examined. These two prefixes
                        // signal a sudo or su account problem, and only their first line is kept.
                        if (cmdOutput.Error.StartsWith("Sorry, user") || cmdOutput.Error.StartsWith("su: Unknown id:"))
                            return new StringReader(cmdOutput.Error).ReadLine();

                        if (!string.IsNullOrEmpty(cmdOutput.Error))
                            return cmdOutput.Error;

                        return null;

                    }
                    finally
                    {
                        ssh.Dispose();
                    }

                }

            }
            catch (Exception ex)
            {
                // Connection and authentication failures land here. Callers treat any non-null
                // return as failure and mark the job "Unknown".
                return new StringReader(ex.Message).ReadLine();
            }
        }

        #endregion

        #region Inactivate Job

        /// <summary>
        /// Sets the job INACTIVE, then blocks until autorep reports IN or the time limit passes. If
        /// sendevent fails, returns at once with Status "Unknown" and its error in JobErrorDetails.
        /// </summary>
        public static JobDetails InactivateJob(JobDetails job, string autosysServer, string user, string password, string owner)
        {
            try
            {
                Server = autosysServer;
                UserName = user;
                Password = password;

                // The trailing "-J " is completed with the quoted job name inside ExecuteJobDzDo.
                job.JobErrorDetails = ExecuteJobDzDo(job.JobName, owner, "sendevent -E CHANGE_STATUS -s INACTIVE -J ");
                if (job.JobErrorDetails != null)
                {
                    job.Status = "Unknown";
                    return job;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);

            }

            // WaitForStatus keeps polling through "Unknown" results, so this returns only when IN
            // is seen or the time limit is reached.
            return WaitForStatus(job, "IN", owner);
        }

        #endregion


        #region Hold Job

        /// <summary>
        /// Puts the job on hold, then blocks until autorep reports OH or the time limit passes. If
        /// sendevent fails, returns at once with Status "Unknown" and its error in JobErrorDetails.
        /// </summary>
        public static JobDetails HoldJob(JobDetails job, string autosysServer, string user, string password, string owner)
        {
            try
            {
                Server = autosysServer;
                UserName = user;
                Password = password;

                job.JobErrorDetails = ExecuteJobDzDo(job.JobName, owner, "sendevent -E JOB_ON_HOLD -J ");
                if (job.JobErrorDetails != null)
                {
                    job.Status = "Unknown";
                    return job;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);

            }

            // OH is the value autorep must show for the loop to end before the time limit.
            return WaitForStatus(job, "OH", owner);
        }

        #endregion

        #region On Ice Job

        /// <summary>
        /// Puts the job on ice, then blocks until autorep reports OI or the time limit passes. If
        /// sendevent fails, returns at once with Status "Unknown" and its error in JobErrorDetails.
        /// </summary>
        public static JobDetails OnIce(JobDetails job, string autosysServer, string user, string password, string owner)
        {
            try
            {
                Server = autosysServer;
                UserName = user;
                Password = password;

                job.JobErrorDetails = ExecuteJobDzDo(job.JobName, owner, "sendevent -E JOB_ON_ICE -J ");
                if (job.JobErrorDetails != null)
                {
                    job.Status = "Unknown";
                    return job;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);

            }

            // OI is the value autorep must show for the loop to end before the time limit.
            return WaitForStatus(job, "OI", owner);
        }
        #endregion

        #region OFF ICE Job


        /// <summary>
        /// Sends JOB_OFF_ICE and reads the status once without waiting; a sendevent error is kept
        /// in JobErrorDetails. A failed read shows the error and exits the application.
        /// </summary>
        public static JobDetails OFFIce(JobDetails job, string autosysServer, string user, string password, string owner)
        {
            try
            {
                Server = autosysServer;
                UserName = user;
                Password = password;

                // Unlike the hold and ice methods, there is no early return on error. The status
                // read below happens even if sendevent failed.
                job.JobErrorDetails = ExecuteJobDzDo(job.JobName, owner, "sendevent -E JOB_OFF_ICE -J ");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);

            }

            // The credentials are passed explicitly because checkRunStatus takes them as
            // parameters instead of reading the static fields.
            return checkRunStatus(job, owner, Server, UserName, Password, null, true);
        }
        #endregion

        #region OFF HOLD Job


        /// <summary>
        /// Sends JOB_OFF_HOLD and reads the status once without waiting; a sendevent error is kept
        /// in JobErrorDetails. A failed read shows the error and exits the application.
        /// </summary>
        public static JobDetails OFFHold(JobDetails job, string autosysServer, string user, string password, string owner)
        {
            try
            {
                Server = autosysServer;
                UserName = user;
                Password = password;

                job.JobErrorDetails = ExecuteJobDzDo(job.JobName, owner, "sendevent -E JOB_OFF_HOLD -J ");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);

            }

            return checkRunStatus(job, owner, Server, UserName, Password, null, true);
        }
        #endregion

        #region WaitForStatus

        /// <summary>
        /// Empty arguments keep the values set by the previous call. A status held on entry is
        /// cleared, so the result always comes from a poll.
        /// </summary>
        public static JobDetails WaitForStatus(JobDetails job, string expectedStatus, string owner, 
            string autosysServer = "", string user = "", string password = "")
        {
            try
            {
                // The check is against "" only, so a null argument replaces the stored value with
                // null.
                if (autosysServer != "")
                    Server = autosysServer;

                if (user != "")
                    UserName = user;

                if (password != "")
                    Password = password;

 

                job.Status = null;
                var stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();

                // Only an exact match or the time limit ends the loop, so a poll that returns
                // "Unknown" keeps it going. Polls run back to back with no pause, and each one
                // opens its own SSH connection.
                while (string.IsNullOrEmpty(job.Status) || job.Status != expectedStatus)
                {
                    job = GetJobStatus(job, owner);

                    // Elapsed minutes are computed from the Hours and Minutes parts. The test
                    // first passes at 601 minutes, for example Hours 10 and Minutes 1.
                    if ((stopWatch.Elapsed.Hours * 60 + stopWatch.Elapsed.Minutes) > 600)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception the job is returned with whatever status the last poll left.
                MessageBox.Show(e.Message);

            }

            return job;
        }


        /// <summary>
        /// Waits while the status is empty or RU. Any other value, including "Unknown", ends the
        /// wait. A status held on entry is cleared, so the result always comes from a poll.
        /// </summary>
        public static JobDetails FSJWaitForStatus(JobDetails job, string owner,
             string autosysServer = "", string user = "", string password = "")
            {

            try
            {
                if (autosysServer != "")
                    Server = autosysServer;

                if (user != "")
                    UserName = user;

                if (password != "")
                    Password = password;

                job.Status = null;
                var stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();

                // RU is the only non-empty status that continues the loop.
                while (string.IsNullOrEmpty(job.Status) || job.Status == "RU")
                {
                    job = GetJobStatus(job, owner);

                    if ((stopWatch.Elapsed.Hours * 60 + stopWatch.Elapsed.Minutes) > 600)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);

            }

            return job;
        }
        #endregion

        #region GetJobStatus

        /// <summary>
        /// Optional ssh lets a caller reuse an open connection, and passing dispose false leaves
        /// that connection open for the caller. Inside this class it is called only with the
        /// defaults, so each call connects and disconnects.
        /// </summary>
        private static JobDetails GetJobStatus(JobDetails job, string owner, SshClient ssh = null, bool dispose = true)
        {
            try
            {
                var cmd = string.Format("autorep -J {0}", ShellQuote(job.JobName));
                var cmdArgs = string.Format("echo {0} | dzdo -S su - {1} -c {2}", ShellQuote(Password), ShellQuote(owner), ShellQuote(cmd));

                if (ssh == null)
                {

                    ssh = new SshClient(Server, UserName, Password);
                    ssh.Connect();

                }

                try
                {
                    var cmdOutput = ssh.RunCommand(cmdArgs);
                    // The account-error line is recorded even when parsing then succeeds, in which
                    // case the status still comes from autorep.
                    if (cmdOutput.Error.StartsWith("Sorry, user") || cmdOutput.Error.StartsWith("su: Unknown id:"))
                        job.JobErrorDetails = new StringReader(cmdOutput.Error).ReadLine();

                    // When no line for the job is found, the error becomes the first line of
                    // stderr. If stderr is empty, ReadLine yields null.
                    if (!FillJobDetails(job, cmdOutput.Result))
                    {
                        job.Status = "Unknown";
                        job.JobErrorDetails = new StringReader(cmdOutput.Error).ReadLine();
                    }
                }
                finally
                {
                    if (dispose)
                        ssh.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed connect, yields Status "Unknown" with the first
                // line of the exception message.
                if (dispose && ssh != null)
                    ssh.Dispose();
                job.Status = "Unknown";
                job.JobErrorDetails = new StringReader(ex.Message).ReadLine();
            }

            return job;
        }

        /// <summary>
        /// Runs the same steps as GetJobStatus, but takes the credentials as parameters and leaves
        /// the static fields untouched. On an exception it shows the message and calls
        /// Application.Exit, then still returns the job.
        /// </summary>
        public static JobDetails checkRunStatus(JobDetails job, string owner, string Server, string UserName, string Password,SshClient ssh = null, bool dispose = true)
        {
            
            try
            {
                var cmd = string.Format("autorep -J {0}", ShellQuote(job.JobName));
                var cmdArgs = string.Format("echo {0} | dzdo -S su - {1} -c {2}", ShellQuote(Password), ShellQuote(owner), ShellQuote(cmd));
                
                if (ssh == null)
                {

                    ssh = new SshClient(Server, UserName, Password);
                    ssh.Connect();

                }

                try
                {
                    var cmdOutput = ssh.RunCommand(cmdArgs);
                    if (cmdOutput.Error.StartsWith("Sorry, user") || cmdOutput.Error.StartsWith("su: Unknown id:"))
                        job.JobErrorDetails = new StringReader(cmdOutput.Error).ReadLine();

                    if (!FillJobDetails(job, cmdOutput.Result))
                    {
                        job.Status = "Unknown";
                        job.JobErrorDetails = new StringReader(cmdOutput.Error).ReadLine();
                    }
                }
                finally
                {
                    if (dispose)
                        ssh.Dispose();
                }
            }
            catch (Exception ex)
            {
                if (dispose && ssh != null)
                    ssh.Dispose();
                job.Status = "Unknown";
                job.JobErrorDetails = new StringReader(ex.Message).ReadLine();
                MessageBox.Show(ex.Message);
                Application.Exit();
            }

            return job;
        }

        /// <summary>
        /// Returns one status per job, in order, after an empty first element from the leading '|'.
        /// For example, jobs in RU and SU give "|RU|SU", split to ["", "RU", "SU"]. status is reset
        /// on each call, so a later call on the same instance returns only its own entries.
        /// </summary>
        public string[] MultiplecheckStatusFunction(List<string> jobName, string owner, string Server, string UserName, string Password, SshClient ssh = null, bool dispose = true)
        {
            // One JobDetails object is reused for every name, so error text from one job can carry
            // over to the next unless it is overwritten.
            JobDetails job = new JobDetails();
            status = string.Empty;
            
            try
            {
   
                try
                {
                    // A single connection serves the whole list instead of one connection per job.
                    if (ssh == null)
                    {

                        ssh = new SshClient(Server, UserName, Password);
                        ssh.Connect();

                    }
                    try
                    {
                        foreach (string jobname in jobName)
                        {
                            job.JobName = jobname;
                            var cmd = string.Format("autorep -J {0}", ShellQuote(job.JobName));
                            var cmdArgs = string.Format("echo {0} | dzdo -S su - {1} -c {2}", ShellQuote(Password), ShellQuote(owner), ShellQuote(cmd));

                            var cmdOutput = ssh.RunCommand(cmdArgs);
                            if (cmdOutput.Error.StartsWith("Sorry, user") || cmdOutput.Error.StartsWith("su: Unknown id:"))
                                job.JobErrorDetails = new StringReader(cmdOutput.Error).ReadLine();

                            if (!FillJobDetails(job, cmdOutput.Result))
                            {
                                job.Status = "Unknown";
                                job.JobErrorDetails = new StringReader(cmdOutput.Error).ReadLine();
                            }

                            // For a job whose line is missing, "Unknown" is appended, so each
                            // processed job still gets exactly one entry.
                            status = status + "|" +  job.Status;

                        }
                    }
                    catch(Exception ex)
                    {
                        // An exception stops the loop. Jobs after the failing one get no entry, so
                        // the array is shorter than the list plus one.
                        MessageBox.Show(ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    // Reached when creating or connecting the client fails. The application exits,
                    // but the finally block and the split below still run.
                    MessageBox.Show(ex.Message);
                    Application.Exit();
                }
            }
            finally
            {
                if (dispose && ssh != null)
                    ssh.Dispose();
            }

            // An empty list leaves status as "", and Split then gives a single empty element.
            MultiplecheckStatus = status.Split('|');

            return MultiplecheckStatus;

        }


        /// <summary>
        /// Returns false only when no output line starts with the job name. A parse exception shows
        /// its message and still returns true, leaving Status as it was before.
        /// </summary>
        private static bool FillJobDetails(JobDetails job, string cmdOutput)
        {
            try
            {
                var reader = new StringReader(cmdOutput);
                string line;
                bool jobFound = false;

                while ((line = reader.ReadLine()) != null)
                {
                    // The match is by prefix, so the first line that begins with the name is used.
                    if (line.StartsWith(job.JobName))
                    {
                        jobFound = true;
                        break;
                    }
                }

                if (!jobFound)
                {
                    return false;
                }

                // Runs of two or more spaces become one, so column padding does not produce empty
                // fields when splitting.
                Regex regex = new Regex("[ ]{2,}");
                line = regex.Replace(line, " ");

                var fields = line.Split(' ');

                // Field 0 is the name. A date column is either "-----" (one field) or a date and a
                // time (two fields). For example, "jobA -----  -----  IN" gives Start "-----", End
                // "-----" and Status "IN" at index 3, while two full dates put Status at index 5.
                var index = 1;
                if (fields[index] == "-----")
                    job.StartDate = fields[index++];
                else
                {
                    job.StartDate = fields[index] + " " + fields[++index];
                    index++;
                }

                if (fields[index] == "-----")
                    job.EndDate = fields[index++];
                else
                {
                    job.EndDate = fields[index] + " " + fields[++index];
                    index++;
                }

                job.Status = fields[index];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


            return true;
        }

        #endregion

        #region ExecuteMultipleJob

        /// <summary>
        /// Every command runs as the owner over one connection. Commands are used as given, with no
        /// job name appended. Failures are only shown, and the loop moves on to the next command.
        /// </summary>
        public void ExecuteMultipleJobDzDo(List<string> jobCommand, string owner, string Server, string UserName, string Password)
        {
             using (var ssh = new SshClient(Server, UserName, Password))
            {

                try
                {
                    ssh.Connect();
                    foreach (string command in jobCommand)
                    {
                        int attemptCount = 3;
                        // Each command gets its own three attempts, with a 5-second sleep before
                        // each attempt.
                        string cmdArgs = string.Format("echo {0} | dzdo -S su - {1} -c {2}", ShellQuote(Password), ShellQuote(owner), ShellQuote(command));

                        try
                        {
                            SshCommand cmdOutput;

                            do
                            {
                                Thread.Sleep(5000);
                                cmdOutput = ssh.RunCommand(cmdArgs);
                                attemptCount = attemptCount - 1;
                            }
                            while (attemptCount > 0 && !string.IsNullOrEmpty(cmdOutput.Error));

                            // Only the stderr of the last attempt is shown.
                            if (!string.IsNullOrEmpty(cmdOutput.Error))
                                MessageBox.Show(cmdOutput.Error);
                        }


                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                    }

                }
                catch (Exception ex)
                {
                    // A failure to connect ends the application, and the using block still
                    // disposes the client.
                    MessageBox.Show(ex.Message);
                    Application.Exit();
                }
            }

        }

        #endregion

        /// <summary>
        /// Wraps the value in single quotes for the remote shell and turns each embedded quote into
        /// '\''. For example, it's becomes 'it'\''s', and null becomes ''.
        /// </summary>
        private static string ShellQuote(string value)
        {
            if (value == null)
                return "''";

            return "'" + value.Replace("'", "'\\''") + "'";
        }

    }


    #region JobDetails
    
    /// <summary>
    /// Carries one job's name and the dates and status parsed from autorep as raw text, with
    /// "-----" where autorep shows no date. JobErrorDetails is set on failure.
    /// </summary>
    public class JobDetails
    {
        public string JobName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Status { get; set; }
        public string JobErrorDetails { get; set; }
    }

    #endregion

}
