/*
 * Reads the server, user, password, owner and job names from the command line and drives the
 * BusinessFunction calls against the first job. Each call's returned JobDetails is printed on one
 * line. It then reads every named job's status, first one job at a time and then all together. If
 * a workbook argument is present, it lists that workbook's sheet names through BusinessFunction1.
 * Exit code 2 means too few arguments and 0 means the run completed.
 */
namespace AutosysJobRunUtility.Example
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Usage: Example.exe SERVER USER PASSWORD OWNER JOB [JOB...] [WORKBOOK.xls|WORKBOOK.xlsx]
    /// Runs the first job and waits for its end, then holds, releases, ices and inactivates it, and
    /// reads every named job's status; then prints the workbook's sheet names.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The four connection arguments plus at least one more argument are needed, so the
            // shortest valid call is SERVER USER PASSWORD OWNER JOB.
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: Example.exe SERVER USER PASSWORD OWNER JOB [JOB...] [WORKBOOK.xls|WORKBOOK.xlsx]");
                return 2;
            }

            string server = args[0], user = args[1], password = args[2], owner = args[3];
            // The workbook is the first argument after OWNER whose name ends in .xls or .xlsx, in
            // any letter case. For example, with "s u p o j1 Book.XLSX j2" it is "Book.XLSX"; when
            // no argument matches, it is null.
            string workbook = args.Skip(4).FirstOrDefault(a => a.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) || a.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase));
            // Every remaining argument other than the workbook name is a job name, kept in order,
            // so the example above gives j1 and j2.
            var jobs = args.Skip(4).Where(a => a != workbook).ToList();
            // Each call gets a new JobDetails for the first job, so no status or dates from one
            // step are carried into the next.
            Func<JobDetails> job = () => new JobDetails { JobName = jobs[0] };

            Print("run", BusinessFunction.ExecuteJobAndGetStatus(job(), server, user, password, owner, "sendevent -E FORCE_STARTJOB -J "));
            Print("hold", BusinessFunction.HoldJob(job(), server, user, password, owner));
            Print("off hold", BusinessFunction.OFFHold(job(), server, user, password, owner));
            Print("on ice", BusinessFunction.OnIce(job(), server, user, password, owner));
            Print("off ice", BusinessFunction.OFFIce(job(), server, user, password, owner));
            Print("inactivate", BusinessFunction.InactivateJob(job(), server, user, password, owner));

            foreach (string name in jobs)
                Print("status", BusinessFunction.checkRunStatus(new JobDetails { JobName = name }, owner, server, user, password));

            // The tests expect the result to start with an empty entry followed by one status per
            // job in list order, so the join prints something like "|IN|OH".
            var statuses = new BusinessFunction().MultiplecheckStatusFunction(jobs, owner, server, user, password);
            Console.WriteLine("statuses of " + string.Join(", ", jobs) + ": " + string.Join("|", statuses));

            if (workbook != null)
            {
                var book = new BusinessFunction1();
                // The extension chooses the reader. The return value is the first sheet's name, or
                // null when the workbook could not be read.
                string first = workbook.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? book.GetXLSXSheetNames(workbook) : book.GetXLSSheetNames(workbook);
                // excelSheets is printed only when the read succeeded, since null marks a failed
                // read.
                Console.WriteLine(first == null ? "sheets of " + workbook + ": not read" : "sheets of " + workbook + ": " + string.Join(", ", book.excelSheets) + " (first " + first + ")");
            }
            return 0;
        }

        private static void Print(string what, JobDetails job)
        {
            // The label is left-aligned in ten columns, and the error part is appended only when
            // JobErrorDetails has text.
            Console.WriteLine("{0,-10} {1}: status {2}, start {3}, end {4}{5}", what, job.JobName, job.Status, job.StartDate, job.EndDate,
                string.IsNullOrEmpty(job.JobErrorDetails) ? "" : ", error " + job.JobErrorDetails);
        }
    }
}
