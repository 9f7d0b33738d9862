/*
 * Collects banner-view statistics into batches and writes them from one background thread. Callers
 * add entries through QueueBannerView to a shared open batch; a full batch goes into a bounded
 * queue, and the thread started by Init with Work takes batches out through Dequeue, sorts entries
 * into page groups and hands each group to Log, which sums views per banner and calls a stored
 * procedure when SQL is enabled. The semaphore limits waiting batches, and the queue's monitor
 * hands batches to the worker.
 */
namespace Renrilix.Partners.Api.Workers.Metrika
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Web.Configuration;

    public class WorkItem
    {
        /// <summary>
        /// The open batch shared by all callers; guarded by workItemLockObject and null after a
        /// flush until the next entry arrives.
        /// </summary>
        private static WorkItem currentWorkItem;
        private static Thread worker;

        public delegate void Worker();
        /// <summary>
        /// Read once when the type initializes; a missing atd_history entry makes that
        /// initialization fail with TypeInitializationException.
        /// </summary>
        public readonly static string ConnString = WebConfigurationManager.ConnectionStrings["atd_history"].ConnectionString;
        /// <summary>
        /// True only when the is_sql setting is exactly "1"; any other value or a missing key
        /// disables database writes in Log.
        /// </summary>
        public readonly static bool is_sql = WebConfigurationManager.AppSettings["is_sql"] == "1";
        /// <summary>
        /// Full batches waiting for the worker; this instance is also the lock and the monitor used
        /// by Enqueue and Dequeue.
        /// </summary>
        private static Queue<WorkItem> queue = new Queue<WorkItem>();
        /// <summary>
        /// Initial and maximum count are both MaxQueueLength, read once here: each Enqueue takes a
        /// slot and each Dequeue gives one back, so at most that many batches wait.
        /// </summary>
        private static Semaphore maxQueueSemaphore = new Semaphore(MaxQueueLength, MaxQueueLength);
        /// <summary>
        /// Guards currentWorkItem in QueueBannerView and the thread setup in Init.
        /// </summary>
        private static object workItemLockObject = new object();

        public ActionType Action { get; set; }
        public ICollection<StatInfo> StatInfoList { get; private set; }

        /// <summary>
        /// Parses the setting on every read; a missing or non-numeric value throws.
        /// </summary>
        public static int MaxQueueLength
        {
            get
            {
                return int.Parse(WebConfigurationManager.AppSettings["MaxQueueLength"]);
            }
        }

        public int Count
        {
            get { return StatInfoList.Count; }
        }

        public static int QueueCount
        {
            get { return queue.Count; }
        }

        public WorkItem(ActionType action)
        {
            Action = action;
            StatInfoList = new List<StatInfo>();
        }
        private void Add(StatInfo info)
        {
            StatInfoList.Add(info);
        }

        /// <summary>
        /// Waits up to one second for a free slot; on timeout the batch is not queued, its entries
        /// are lost and an error with event ID 101 is logged. Pulse runs inside the lock, as
        /// Monitor requires, to wake the worker blocked in Dequeue.
        /// </summary>
        private void Enqueue()
        {
            if (maxQueueSemaphore.WaitOne(1000))
            {
                lock (queue)
                {
                    queue.Enqueue(this);

                    System.Threading.Monitor.Pulse(queue);
                }
            }
            else
            {
                EventLog.WriteEntry("Application",
                                    "Timed-out enqueueing a WorkItem.  Queue size = " + QueueCount + ", Action = " +
                                    this.Action,
                                    EventLogEntryType.Error, 101);
            }
        }


        /// <summary>
        /// With batchSize 3, the first two calls only add to the open batch, the third brings Count
        /// to 3, queues the batch and clears it, and the fourth starts a new one; a batchSize of 1
        /// or less queues on every call.
        /// </summary>
        public static void QueueBannerView(StatInfo info, int batchSize)
        {
            lock (workItemLockObject)
            {
                if (currentWorkItem == null)
                    currentWorkItem = new WorkItem(ActionType.AddBannersShows);

                currentWorkItem.Add(info);

                if (currentWorkItem.Count >= batchSize)
                {
                    // Enqueue runs while workItemLockObject is held, so other callers wait behind
                    // it for up to the one-second timeout when the queue is full.
                    currentWorkItem.Enqueue();
                    currentWorkItem = null;
                }
            }
        }

        /// <summary>
        /// Blocks until a batch is available: Monitor.Wait releases the queue lock while sleeping
        /// and retakes it before returning, and the loop checks Count again after each wake.
        /// </summary>
        public static WorkItem Dequeue()
        {
            lock (queue)
            {
                while (true)
                {
                    if (queue.Count > 0)
                    {
                        WorkItem wi = queue.Dequeue();
                        maxQueueSemaphore.Release();
                        return wi;
                    }

                    System.Threading.Monitor.Wait(queue);
                }
            }
        }

        /// <summary>
        /// Creates the thread on the first call only; later calls start it only when it is not
        /// running.
        /// </summary>
        public static void Init(Worker work)
        {
            lock (workItemLockObject)
            {
                if (worker == null)
                    worker = new Thread(work.Invoke);
                if (!worker.IsAlive)
                    worker.Start();
            }
        }

        /// <summary>
        /// Loops on the worker thread; ThreadAbortException ends it quietly, while any other
        /// exception is logged with event ID 103 and rethrown.
        /// </summary>
        public static void Work()
        {
            try
            {
                while (true)
                {
                    WorkItem wi = Dequeue();




                    // Main matches only by exact, case-sensitive equality; the others match by
                    // prefix against the lowercased page, so "~/Web/Price/List.aspx" lands in the
                    // price group. No prefix starts another, so each entry falls into exactly one
                    // of five groups; Page must not be null.
                    var main = "~/";
                    var price = "~/web/price/";
                    var dvizenieSub = "~/web/pages/orderssubclients.aspx";
                    var dvizenie = "~/web/pages/clientsorders.aspx";

                    // Only AddBannersShows is handled; a batch with any other action is taken from
                    // the queue and dropped.
                    switch (wi.Action)
                    {
                        case ActionType.AddBannersShows:
                            {

                                var list = new List<ShowBanner>();

                                var mainList = wi.StatInfoList.Where(l => l.Page == main);

                                foreach (var s in mainList)
                                {

                                    foreach (var show in s.Shows)
                                    {
                                        // Each show is stored under the group key, not its own
                                        // page, so a view on ~/web/price/list.aspx is logged as
                                        // ~/web/price/.
                                        list.Add(new ShowBanner
                                        {
                                            banner_id = show.banner_id,
                                            count = show.count,
                                            page = main
                                        });
                                    }
                                }

                                // Log is skipped for an empty group, so no database call is made
                                // for it.
                                if (list.Count() > 0)
                                    Log(list, main);

                                list = new List<ShowBanner>();

                                var priceList = wi.StatInfoList.Where(l => l.Page.ToLower().StartsWith(price));


                                foreach (var s in priceList)
                                {
                                    foreach (var show in s.Shows)
                                    {
                                        list.Add(new ShowBanner
                                        {
                                            banner_id = show.banner_id,
                                            count = show.count,
                                            page = price
                                        });
                                    }
                                }
                                if (list.Count() > 0)
                                    Log(list, price);

                                list = new List<ShowBanner>();

                                var dvizenieSubList = wi.StatInfoList.Where(l =>
                                    l.Page.ToLower().StartsWith(dvizenieSub));

                                foreach (var s in dvizenieSubList)
                                {
                                    foreach (var show in s.Shows)
                                    {
                                        list.Add(new ShowBanner
                                        {
                                            banner_id = show.banner_id,
                                            count = show.count,
                                            page = dvizenieSub
                                        });
                                    }
                                }
                                if (list.Count() > 0)
                                    Log(list, dvizenieSub);


                                list = new List<ShowBanner>();

                                var dvizenieList = wi.StatInfoList.Where(l =>
                                    l.Page.ToLower().StartsWith(dvizenie));

                                foreach (var s in dvizenieList)
                                {
                                    foreach (var show in s.Shows)
                                    {
                                        list.Add(new ShowBanner
                                        {
                                            banner_id = show.banner_id,
                                            count = show.count,
                                            page = dvizenie
                                        });
                                    }
                                }
                                if (list.Count() > 0)
                                    Log(list, dvizenie);


                                list = new List<ShowBanner>();

                                // Everything outside the four named groups is recorded together
                                // under ~/path.
                                var otherList = wi.StatInfoList.Where(l =>
                                    l.Page != main && !l.Page.ToLower().StartsWith(price) && !l.Page.ToLower().StartsWith(dvizenieSub) && !l.Page.ToLower().StartsWith(dvizenie));

                                foreach (var s in otherList)
                                {
                                    foreach (var show in s.Shows)
                                    {
                                        list.Add(new ShowBanner
                                        {
                                            banner_id = show.banner_id,
                                            count = show.count,
                                            page = "~/path"
                                        });
                                    }
                                }

                                if (list.Count() > 0)
                                    Log(list, "~/path");

                                break;
                            }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Application", "Error in MarketModule worker thread: " + ex.Message, EventLogEntryType.Error, 103);
                throw;
            }
        }

        /// <summary>
        /// Sums the count field of each banner's entries in this batch. Three entries for banner 7
        /// with count 2 give c = 6.
        /// </summary>
        private static void Log(IEnumerable<ShowBanner> shows, string page)
        {
            var ids = shows
            .GroupBy(s => s.banner_id)
                .Select(g => new { id = g.Key, c = g.Sum(s => s.count) }).ToList();
            // With is_sql false no database call is made; the text summary below is still built.
            if (is_sql)
            {

                try
                {
                    using (SqlConnection conn = new SqlConnection(ConnString))
                    {
                        // One command is prepared and run once per banner with its parameters
                        // reassigned, and every row shares the single @up_time taken before the
                        // loop.
                        using (SqlCommand cmd = new SqlCommand("add_banner_view_proc", conn))
                        {
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;
                            cmd.Parameters.Add(new SqlParameter("@banner_id", System.Data.SqlDbType.Int, 4));
                            cmd.Parameters.Add(new SqlParameter("@count", System.Data.SqlDbType.Int, 4));
                            // When page is null the @page parameter is left out, so the procedure's
                            // default applies.
                            if (page != null)
                                cmd.Parameters.AddWithValue("@page", page);
                            cmd.Parameters.AddWithValue("@up_time", DateTime.Now);
                            conn.Open();

                            foreach (var f in ids)
                            {
                                cmd.Parameters["@banner_id"].Value = f.id;
                                cmd.Parameters["@count"].Value = f.c;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The first failure ends the loop, so remaining banners in this group are not
                    // written; the exception is logged under the renrilix source and not rethrown,
                    // so the worker keeps running.
                    EventLog.WriteEntry("renrilix", $"workItem_Work_ {ex.Message}{DateTime.Now.ToString()}");
                }
            }
            var sb = new StringBuilder();
            sb.AppendLine(DateTime.Now.ToString());
            var i = 0;
            foreach (var f in ids)
            {
                if (i < ids.Count() - 1)
                {
                    sb.AppendLine($"{page}***{f.id}***{f.c}***");
                }
                else
                {
                    sb.Append($"{page}***{f.id}***{f.c}***");
                }
                i++;
            }
        }
    }
}
