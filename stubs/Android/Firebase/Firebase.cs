// Stand-in for the Firebase packages the app calls. No Firebase server is reached: the push token
// comes from the setting GALSAREL_FCM_TOKEN (empty without it), analytics events are kept in the
// analytics instance, and the job dispatcher keeps the jobs scheduled but runs none. Messaging and
// instance id services are the bases of the app's push services (nothing delivers pushes here).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        // The events logged, oldest first, with their parameters.
        public readonly List<KeyValuePair<string, Bundle>> Events = new List<KeyValuePair<string, Bundle>>();

        public string CurrentScreen { get; private set; }

        public static FirebaseAnalytics GetInstance(Context context) => instance;

        public void LogEvent(string name, Bundle parameters)
        {
            lock (Events)
            {
                Events.Add(new KeyValuePair<string, Bundle>(name, parameters));
            }
        }

        public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride) => CurrentScreen = screenName;
    }
}

namespace Firebase.Iid
{
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token => System.Environment.GetEnvironmentVariable("GALSAREL_FCM_TOKEN") ?? "";
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    // A push as the messaging service hands it to the app.
    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        public RemoteMessage(string from, string messageId, IDictionary<string, string> data, string notificationBody)
        {
            From = from;
            MessageId = messageId;
            Data = data;
            notification = notificationBody == null ? null : new Notification { Body = notificationBody };
        }

        public string From { get; }

        public string MessageId { get; }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public string Body { get; internal set; }
        }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}

namespace Firebase.JobDispatcher
{
    public static class Constraint
    {
        public const int OnAnyNetwork = 2;
    }

    public interface IDriver : Android.Runtime.IJavaObject
    {
    }

    public sealed class GooglePlayDriver : Java.Lang.Object, IDriver
    {
        public GooglePlayDriver(Context context)
        {
        }
    }

    public interface IJobParameters : Android.Runtime.IJavaObject
    {
    }

    public class JobTrigger : Java.Lang.Object
    {
        public sealed class ExecutionWindowTrigger : JobTrigger
        {
            public ExecutionWindowTrigger(int windowStart, int windowEnd)
            {
            }
        }
    }

    public sealed class RetryStrategy : Java.Lang.Object
    {
        public static RetryStrategy DefaultExponential { get; } = new RetryStrategy();
    }

    public sealed class Job : Java.Lang.Object
    {
        Job(string tag, Java.Lang.Class service)
        {
            Tag = tag;
            Service = service;
        }

        public string Tag { get; }

        public Java.Lang.Class Service { get; }

        // Trigger, recurrence, lifetime, constraints and retries only matter to a dispatcher that runs jobs.
        public sealed class Builder : Java.Lang.Object
        {
            string tag;
            Java.Lang.Class service;

            internal Builder()
            {
            }

            public Builder SetTag(string tag)
            {
                this.tag = tag;
                return this;
            }

            public Builder SetService(Java.Lang.Class service)
            {
                this.service = service;
                return this;
            }

            public Builder SetTrigger(JobTrigger trigger) => this;

            public Builder SetRecurring(bool recurring) => this;

            public Builder SetLifetime(int lifetime) => this;

            public Builder SetConstraints(params int[] constraints) => this;

            public Builder SetRetryStrategy(RetryStrategy retryStrategy) => this;

            public Builder SetReplaceCurrent(bool replaceCurrent) => this;

            public Job Build() => new Job(tag, service);
        }
    }

    public sealed class FirebaseJobDispatcher : Java.Lang.Object
    {
        public const int ScheduleResultSuccess = 0;

        // The jobs scheduled, by tag.
        public static readonly Dictionary<string, Job> Jobs = new Dictionary<string, Job>();

        public FirebaseJobDispatcher(IDriver driver)
        {
        }

        public Job.Builder NewJobBuilder() => new Job.Builder();

        public int Schedule(Job job)
        {
            lock (Jobs)
            {
                Jobs[job.Tag] = job;
            }
            return ScheduleResultSuccess;
        }

        public int Cancel(string tag)
        {
            lock (Jobs)
            {
                Jobs.Remove(tag);
            }
            return 0;
        }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(IJobParameters job);

        public abstract bool OnStopJob(IJobParameters job);

        // The job is over; the dispatcher runs no jobs here, so there is no one to tell.
        public void JobFinished(IJobParameters job, bool needsReschedule)
        {
        }
    }
}
