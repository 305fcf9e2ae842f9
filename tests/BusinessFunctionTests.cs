namespace AutosysJobRunUtility.Tests
{
    using System.Collections.Generic;
    using Xunit;

    /// <summary>
    /// Drives the jobs of the stand-in Autosys host (stubs/autosys-host.sh). The tests share its jobs,
    /// so they stay in this one class, which xunit runs one test at a time.
    /// </summary>
    public class BusinessFunctionTests
    {
        /// <summary>
        /// User is the login and Owner is the account whose jobs are changed. Passing User in the
        /// owner position is how the permission failure below is produced.
        /// </summary>
        private const string Server = "127.0.0.1", User = "autouser", Password = "Autos-pass1", Owner = "jobowner";
        /// <summary>
        /// Start and end dates must look like two digits, slash, two digits, slash, four digits, a
        /// space, then hours, minutes and seconds.
        /// </summary>
        private const string Date = @"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d$";

        private static JobDetails Job(string name)
        {
            return new JobDetails { JobName = name };
        }

        [Fact]
        public void ExecuteJobAndGetStatus_WaitsUntilTheJobLeavesRunning()
        {
            // The command prefix is passed as its own argument. A job that succeeds must come back
            // SU with both dates filled in.
            var good = BusinessFunction.ExecuteJobAndGetStatus(Job("good_job"), Server, User, Password, Owner, "sendevent -E FORCE_STARTJOB -J ");
            Assert.Equal("SU", good.Status);
            Assert.Matches(Date, good.StartDate);
            Assert.Matches(Date, good.EndDate);

            // The same object again, still SU from the first run: the wait must see the new run.
            string firstStart = good.StartDate;
            var again = BusinessFunction.ExecuteJobAndGetStatus(good, Server, User, Password, Owner, "sendevent -E FORCE_STARTJOB -J ");
            Assert.Equal("SU", again.Status);
            // A new start time shows the second call waited for the new run instead of returning
            // the earlier SU at once.
            Assert.NotEqual(firstStart, again.StartDate);

            var failed = BusinessFunction.ExecuteJobAndGetStatus(Job("fail_job"), Server, User, Password, Owner, "sendevent -E FORCE_STARTJOB -J ");
            // A job that ends in failure is reported as FA rather than as an error.
            Assert.Equal("FA", failed.Status);
        }

        [Fact]
        public void InactivateJob_ReturnsTheJobInactive()
        {
            Assert.Equal("IN", BusinessFunction.InactivateJob(Job("idle_job"), Server, User, Password, Owner).Status);

            // autouser may read jobowner's job but not change it, so sendevent fails.
            var denied = BusinessFunction.InactivateJob(Job("idle_job"), Server, User, Password, User);
            // A refused command does not throw; it gives "Unknown" and keeps the host's message.
            Assert.Equal("Unknown", denied.Status);
            Assert.Contains("Permission denied", denied.JobErrorDetails);
        }

        [Fact]
        public void HoldJob_ReturnsTheJobOnHold()
        {
            Assert.Equal("OH", BusinessFunction.HoldJob(Job("idle_job"), Server, User, Password, Owner).Status);
        }

        [Fact]
        public void OnIce_ReturnsTheJobOnIce()
        {
            Assert.Equal("OI", BusinessFunction.OnIce(Job("idle_job"), Server, User, Password, Owner).Status);
        }

        [Fact]
        public void OFFHold_TakesTheJobOffHold()
        {
            BusinessFunction.HoldJob(Job("idle_job"), Server, User, Password, Owner);
            var job = BusinessFunction.OFFHold(Job("idle_job"), Server, User, Password, Owner);
            // How a job ends up after leaving hold is not fixed, so the test asserts only that it
            // is neither OH nor a failed read.
            Assert.NotEqual("OH", job.Status);
            Assert.NotEqual("Unknown", job.Status);
        }

        [Fact]
        public void OFFIce_TakesTheJobOffIce()
        {
            // The job is iced first so that OFFIce has an ice state to remove.
            BusinessFunction.OnIce(Job("idle_job"), Server, User, Password, Owner);
            var job = BusinessFunction.OFFIce(Job("idle_job"), Server, User, Password, Owner);
            Assert.NotEqual("OI", job.Status);
            Assert.NotEqual("Unknown", job.Status);
        }

        [Fact]
        public void WaitForStatus_TakesTheConnectionAsArguments()
        {
            // The job is started with a complete sendevent command, and then both wait methods are
            // called with the connection passed as arguments.
            new BusinessFunction().ExecuteMultipleJobDzDo(new List<string> { "sendevent -E FORCE_STARTJOB -J good_job" }, Owner, Server, User, Password);
            Assert.Equal("SU", BusinessFunction.WaitForStatus(Job("good_job"), "SU", Owner, Server, User, Password).Status);
            Assert.Equal("SU", BusinessFunction.FSJWaitForStatus(Job("good_job"), Owner, Server, User, Password).Status);
        }

        [Fact]
        public void CheckRunStatus_ReadsOneJob_AndReportsAnUnknownName()
        {
            // Holding the job first gives a known status to read back.
            BusinessFunction.HoldJob(Job("idle_job"), Server, User, Password, Owner);
            Assert.Equal("OH", BusinessFunction.checkRunStatus(Job("idle_job"), Owner, Server, User, Password).Status);

            var unknown = BusinessFunction.checkRunStatus(Job("no_such_job"), Owner, Server, User, Password);
            // An unknown job name yields "Unknown", and the error text names the job.
            Assert.Equal("Unknown", unknown.Status);
            Assert.Contains("no_such_job", unknown.JobErrorDetails);
        }

        [Fact]
        public void MultiplecheckStatusFunction_ReadsEachJobsCurrentStatus()
        {
            var jobs = new List<string> { "idle_job", "fail_job" };
            var function = new BusinessFunction();
            BusinessFunction.InactivateJob(Job("idle_job"), Server, User, Password, Owner);
            BusinessFunction.HoldJob(Job("fail_job"), Server, User, Password, Owner);
            // The expected array has a leading empty entry, then one status per job in the order
            // listed.
            Assert.Equal(new[] { "", "IN", "OH" }, function.MultiplecheckStatusFunction(jobs, Owner, Server, User, Password));

            BusinessFunction.HoldJob(Job("idle_job"), Server, User, Password, Owner);
            // After idle_job is held, the same instance reports OH, which shows each call reads
            // the current status instead of reusing the earlier one.
            Assert.Equal(new[] { "", "OH", "OH" }, function.MultiplecheckStatusFunction(jobs, Owner, Server, User, Password));
        }

        [Fact]
        public void ExecuteMultipleJobDzDo_RunsEachCommandAsTheOwner()
        {
            // Each string is a complete command. Both commands take effect, as the two status
            // reads that follow confirm.
            new BusinessFunction().ExecuteMultipleJobDzDo(new List<string> { "sendevent -E JOB_ON_HOLD -J idle_job", "sendevent -E JOB_ON_ICE -J fail_job" }, Owner, Server, User, Password);
            Assert.Equal("OH", BusinessFunction.checkRunStatus(Job("idle_job"), Owner, Server, User, Password).Status);
            Assert.Equal("OI", BusinessFunction.checkRunStatus(Job("fail_job"), Owner, Server, User, Password).Status);
        }
    }
}
