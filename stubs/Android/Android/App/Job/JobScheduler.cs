// Stand-in for Mono.Android's Android.App.Job: the job scheduler keeps the jobs the app schedules
// (AllPendingJobs) and runs each once when it is scheduled, as Android runs a periodic job within its
// first period (its later periods are not run here): the job's service is created and its
// OnStartJob called off the main thread; a job service is the base of the app's background jobs.
using System.Collections.Generic;
using Android.Content;

namespace Android.App.Job
{
    public sealed class JobInfo : Java.Lang.Object
    {
        JobInfo(int id, ComponentName service)
        {
            Id = id;
            Service = service;
        }

        public int Id { get; }

        public ComponentName Service { get; }

        // The period and persistence only matter to a scheduler that runs jobs.
        public sealed class Builder : Java.Lang.Object
        {
            readonly int jobId;
            readonly ComponentName jobService;

            public Builder(int jobId, ComponentName jobService)
            {
                this.jobId = jobId;
                this.jobService = jobService;
            }

            public Builder SetPeriodic(long intervalMillis) => this;

            public Builder SetPersisted(bool isPersisted) => this;

            public JobInfo Build() => new JobInfo(jobId, jobService);
        }
    }

    public sealed class JobParameters : Java.Lang.Object
    {
    }

    public sealed class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;

        readonly List<JobInfo> jobs = new List<JobInfo>();

        internal JobScheduler()
        {
        }

        public IList<JobInfo> AllPendingJobs
        {
            get
            {
                lock (jobs)
                {
                    return jobs.ToArray();
                }
            }
        }

        // A job replaces the one with its id.
        public int Schedule(JobInfo job)
        {
            lock (jobs)
            {
                jobs.RemoveAll(j => j.Id == job.Id);
                jobs.Add(job);
            }
            System.Threading.Tasks.Task.Run(() => ((JobService)System.Activator.CreateInstance(job.Service.Type)).OnStartJob(new JobParameters()));
            return ResultSuccess;
        }

        public void Cancel(int jobId)
        {
            lock (jobs)
            {
                jobs.RemoveAll(j => j.Id == jobId);
            }
        }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        // The job is over; its next run is not made here, so there is no one to tell.
        public void JobFinished(JobParameters @params, bool wantsReschedule)
        {
        }
    }
}
