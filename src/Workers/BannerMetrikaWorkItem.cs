/*
 * Collects banner-view records into batches and hands each full batch through a bounded blocking
 * queue to a background thread, which turns it into hourly counts and writes them either as log
 * lines or to the database. QueueBannerView fills one shared pending batch under a lock and
 * enqueues it once it reaches batchSize. The semaphore caps queued batches at MaxQueueLength, and
 * Enqueue drops a batch after one second without a slot. Init starts a single consumer thread from
 * a given delegate, and Work is a loop that fits it: it blocks in Dequeue, and each removed batch
 * frees a semaphore slot. Log groups records through Accum and can also count bot-banner hits per
 * IP through AccumForBots.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Renrilix.Partners.Api.Workers.Metrika;
using Renrilix.Partners.Domain.DbStore.Metrika;
using Renrilix.Partners.Domain.Metrik;
using Renrilix.Partners.Models;
using Infrastructure.Domain.Logging;
using Infrastructure.Nlog;

namespace Renrilix.Partners.Api.Workers
{
    using System;
    using System.Web.Configuration;
    using ILogger = Infrastructure.Domain.Logging.ILogger;


    public class BannerMetrikaWorkItem
    {
        public delegate void BannerMetrikaWorker();


        /// <summary>
        /// Read once when the type is first used; a missing "renrilix_online" connection string makes
        /// the type initializer throw.
        /// </summary>
        public static readonly string ConnString = WebConfigurationManager.ConnectionStrings["renrilix_online"].ConnectionString;
        /// <summary>
        /// When the is_page_sql setting is exactly "1", Log writes aggregated rows to the database
        /// through _metrik. Any other value, or a missing key, makes Log write semicolon-separated
        /// log lines instead.
        /// </summary>
        public static readonly bool is_sql = WebConfigurationManager.AppSettings["is_page_sql"] == "1";
        /// <summary>
        /// Exactly "1" turns on the per-IP bot count in Log, and only the database path stores that
        /// count.
        /// </summary>
        static readonly bool is_bot_counter = WebConfigurationManager.AppSettings["is_bot_counter"] == "1";

        /// <summary>
        /// Shared FIFO of full batches. Every access is under lock(queue), and the same object is
        /// the monitor that Dequeue waits on and Enqueue pulses.
        /// </summary>
        private static Queue<BannerMetrikaWorkItem> queue = new Queue<BannerMetrikaWorkItem>();
       
        /// <summary>
        /// Both counts come from MaxQueueLength, so the setting must parse as an integer or type
        /// initialisation fails. Each queued batch holds one slot until Dequeue releases it.
        /// </summary>
        private static Semaphore maxQueueSemaphore = new Semaphore(MaxQueueLength, MaxQueueLength);

        /// <summary>
        /// Batch still being filled by QueueBannerView; when it is null, the next view starts a new
        /// batch. It is guarded by metrikaWorkItemLockObject.
        /// </summary>
        private static BannerMetrikaWorkItem currentMetrikaWorkItem;
        private static object metrikaWorkItemLockObject = new object();
        private static Thread worker;
        private static ILogger _log = new NlogLogger();
        /// <summary>
        /// ConnString is already set here because static fields initialise in textual order.
        /// </summary>
        private static IMetrikManager _metrik = new MetrikManager(ConnString);

        public MetrikaActionType Action
        {
            get;
            set;
        }

        public ICollection<BannerMetrikaInfo> StatInfoList
        {
            get;
            private set;
        }

        public static int MaxQueueLength
        {
            get
            {
                return int.Parse(WebConfigurationManager.AppSettings["MetrikaMaxQueueLength"]);
            }
        }

        public int Count
        {
            get
            {
                return this.StatInfoList.Count;
            }
        }

        public static int QueueCount
        {
            get
            {
                return queue.Count;
            }
        }

        public BannerMetrikaWorkItem(MetrikaActionType actiontype)
        {
            this.Action = actiontype;
            this.StatInfoList = new List<BannerMetrikaInfo>();
        }

        private void AddMetrik(BannerMetrikaInfo info)
        {
            this.StatInfoList.Add(info);
        }

        /// <summary>
        /// Waits up to one second for a free semaphore slot. On timeout the batch is not queued,
        /// and only an Application event-log error records it. Pulse wakes one thread blocked in
        /// Dequeue.
        /// </summary>
        private void Enqueue()
        {
            if (maxQueueSemaphore.WaitOne(1000))
            {
                lock (queue)
                {
                    queue.Enqueue(this);
                    Monitor.Pulse(queue); 
                }
            }
            else
            {
                EventLog.WriteEntry("Application", String.Concat("Timed-out enqueueing a MetrikWorkItem.  Queue size = ", BannerMetrikaWorkItem.QueueCount, ", Action = ", this.Action), EventLogEntryType.Error, 0x65);
            }
        }

        /// <summary>
        /// With batchSize 3, the third call enqueues three records and the fourth call opens a new
        /// batch. A batchSize of 1 or less enqueues every record at once. Records in an unfilled
        /// batch wait for later calls. Enqueue runs inside the lock, so a full queue can hold other
        /// callers for up to one second.
        /// </summary>
        public static void QueueBannerView(BannerMetrikaInfo info, int batchSize)
        {
            lock (metrikaWorkItemLockObject)
            {
                if (currentMetrikaWorkItem == null)
                {
                    currentMetrikaWorkItem = new BannerMetrikaWorkItem(MetrikaActionType.Add);
                }
                currentMetrikaWorkItem.AddMetrik(info);

                if (currentMetrikaWorkItem.Count >= batchSize)
                {
                    currentMetrikaWorkItem.Enqueue();
                    currentMetrikaWorkItem = null;
                }
            }
        }

        /// <summary>
        /// Blocks until a batch is available and returns the oldest one. Monitor.Wait releases the
        /// lock while waiting and retakes it before the loop checks Count again, so a wake-up that
        /// finds the queue empty just waits again.
        /// </summary>
        public static BannerMetrikaWorkItem Dequeue()
        {
            BannerMetrikaWorkItem result;
            lock (queue)
            {
                while (true)
                {
                    if (queue.Count > 0)
                    {
                        result = queue.Dequeue();
                        maxQueueSemaphore.Release();
                        break;
                    }
                    Monitor.Wait(queue);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the thread from work on the first call and starts it if it is not running. The
        /// lock ensures that concurrent calls create only one thread.
        /// </summary>
        public static void Init(WorkItem.Worker work)
        {
            lock (metrikaWorkItemLockObject)
            {
                if (worker == null)
                {
                    worker = new Thread(new ThreadStart(work));
                }
                if (!worker.IsAlive)
                {
                    worker.Start();
                }
            }
        }

        /// <summary>
        /// Takes batches in queue order and passes Add batches to Log; batches with any other
        /// action are removed without effect. A thread abort ends the loop quietly. Any other
        /// exception is logged as Fatal and rethrown, which ends this thread.
        /// </summary>
        public static void Work()
        {
            try
            {
                while (true)
                {
                    BannerMetrikaWorkItem nextToWork = Dequeue();
                    switch (nextToWork.Action)
                    {
                        case MetrikaActionType.Add:
                            Log(nextToWork.StatInfoList.ToList());
                            break;
                        default:
                            break;
                    }                        
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                _log.Log(new LogEntry(LoggingLevel.Fatal, String.Format("ApplicationError in MarketModule worker thread: {0}", ex.Message)));
                throw;
            }
        }

        /// <summary>
        /// Aggregates the batch once with Accum. When is_bot_counter is set, it also counts bot
        /// hits on the price page through AccumForBots.
        /// </summary>
        private static void Log(List<BannerMetrikaInfo> info)
        {
            var res = Accum(info);
            IEnumerable<BannerMetrikaInfo> resBot = null;

            if (is_bot_counter)
            {
                resBot = AccumForBots(info, PageEnum.price);
            }

            if (!is_sql)
            {

                // Writes one Info entry per row, with fields in the order
                // Page;Client;Place;CityID;BannerID;Yyyy;MM;Dd;Hour;Minute;Pokazov. Accum
                // truncates times to the hour, so Minute is 0. Page is re-detected from the path
                // Url that Accum stored.
                foreach (var i in res)
                {
                    var item = new LogEntry(
                        LoggingLevel.Info,
                        String.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10}",
                                     i.Page,
                                     i.Client,
                                     i.Place,
                                     i.CityID,
                                     i.BannerID,
                                     i.Yyyy,
                                     i.MM,
                                     i.Dd,
                                     i.Hour,
                                     i.Minute,
                                     i.Pokazov
                        )
                        );
                    _log.Log(item);

                }

            }
            else
            {
                var list = new List<MetrikaItem>();

                // Any exception from building the lists or from either database call is logged
                // with the current time, and the batch is not retried. If AddPokazBannerov throws,
                // the bot counts are not written.
                try
                {

                    foreach (var item in res)
                    {
                        list.Add(new MetrikaItem(item.Ip, item.CityID, item.Pokazov, item.Yyyy, item.MM, item.Dd, item.Hour,
                            item.Minute, item.Page, item.BannerID, (int)item.Client, item.Place));

                    }

                     _metrik.AddPokazBannerov(list);

                    if (resBot != null && is_bot_counter)
                    {
                        var listBot = new List<MetrikaItem>();

                        foreach (var item in resBot)
                        {
                            listBot.Add(new MetrikaItem(item.Ip, item.CityID, item.Pokazov, item.Yyyy, item.MM, item.Dd, item.Hour,
                                item.Minute, item.Page, item.BannerID, (int)item.Client, item.Place));

                        }

                        _metrik.AddBotCounter(listBot);
                    }
                }
                catch (Exception ex)
                {
                    _log.Log(ex.Message + " " + DateTime.Now);
                }
            }
        }      
        private LogEntry LogEntry(string msg)
        {
            return new LogEntry(LoggingLevel.Info, msg);
        }

        /// <summary>
        /// Produces one row per month, day, hour, page, client, place, city and banner, with the
        /// number of matching records in Pokazov. Every combination of distinct values is tried,
        /// and each try scans all records, so cost grows with the product of the distinct counts
        /// times the batch size. Only combinations with at least one record yield a row.
        /// </summary>
        private static IEnumerable<BannerMetrikaInfo> Accum(IEnumerable<BannerMetrikaInfo> info)
        {
            if (info == null)
            {
                return null;
            }

            // Bot-banner records are counted only by AccumForBots.
            info = info.Where(it => it.BannerID != EnumKeys.bot_banner_id);

            var res = new List<BannerMetrikaInfo>();

            var bannerMetrikaInfos = info as BannerMetrikaInfo[] ?? info.ToArray();

            var pages = bannerMetrikaInfos.Select(i => i.Page).Distinct().ToList();
            // Clients are collected as ints and turned back into the enum by parsing the numeric
            // string when each row is built.
            var clients = bannerMetrikaInfos.Select(i => i.Client).Distinct().Cast<int>().ToList();
            var places = bannerMetrikaInfos.Select(i => i.Place).Distinct().ToList();
            var monthes = bannerMetrikaInfos.Select(i => i.MM).Distinct().ToList();
            var days = bannerMetrikaInfos.Select(i => i.Dd).Distinct().ToList();
            var hours = bannerMetrikaInfos.Select(i => i.Hour).Distinct().ToList();
            var banners = bannerMetrikaInfos.Select(i => i.BannerID).Distinct().ToList();
            var cities = bannerMetrikaInfos.Select(i => i.CityID).Distinct().ToList();

            // Year is not a grouping key: a row takes its year from the first record with the same
            // month and day, so the same day in different years merges into one row. That First
            // call cannot fail, because a row exists only if such a record was counted. Example:
            // views of banner 7 at 10:15 and 10:40, with all other keys equal, give one row with
            // Time 10:00 and Pokazov 2.
            foreach (var MM in monthes)
            {
                foreach (var day in days)
                {
                    foreach (var hour in hours)
                    {
                        foreach (var page in pages)
                        {
                            foreach (var client in clients)
                            {
                                foreach (var place in places)
                                {
                                    foreach (var city in cities)
                                    {
                                        // Place is part of the match, so each place keeps its own count.
                                        res.AddRange(banners.Select(id => new { id, count = bannerMetrikaInfos.Count(i => i.CityID == city
                                                                                                                          && i.Page == page
                                                                                                                          && (int)i.Client == client 
                                                                                                                          && i.MM == MM
                                                                                                                          && i.Dd == day
                                                                                                                          && i.Hour == hour
                                                                                                                          && i.BannerID == id
                                                                                                                          && i.Place == place
                                                                                                                           )})
                                                    .Where(c => c.count > 0).Select(c => new BannerMetrikaInfo()
                                                    {
                                                        Url = Pages.ToStr(page), 
                                                        CityID = city,
                                                        BannerID = c.id,
                                                        Time = new DateTime(bannerMetrikaInfos.First(i => i.MM == MM && i.Dd == day).Yyyy, MM, day, hour, 0, 0),
                                                        Pokazov = c.count,
                                                        Client = (Models.Metrik.ClientType)Enum.Parse(typeof(Models.Metrik.ClientType), client.ToString()),
                                                        Place = place
                                                    }));
                                    }
                                }

                            }
                        }

                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Counts bot-banner records whose derived Page equals pageInInterest.ToString(), per
        /// month, day, hour and IP. Only non-zero counts produce a row. Each row carries Ip, the
        /// path from Pages.ToStr, the hour-truncated Time and Pokazov, and leaves city, client and
        /// place at their defaults.
        /// </summary>
        private static IEnumerable<BannerMetrikaInfo> AccumForBots(IEnumerable<BannerMetrikaInfo> info, PageEnum pageInInterest)
        {
            if (info == null)
            {
                return null;
            }

            var res = new List<BannerMetrikaInfo>();

            var bannerMetrikaInfos = info as BannerMetrikaInfo[] ?? info.ToArray();
            
            var monthes = bannerMetrikaInfos.Select(i => i.MM).Distinct().ToList();
            var days = bannerMetrikaInfos.Select(i => i.Dd).Distinct().ToList();
            var hours = bannerMetrikaInfos.Select(i => i.Hour).Distinct().ToList();
            var ips = bannerMetrikaInfos.Select(i => i.Ip).Distinct().ToList();

            string  page=pageInInterest.ToString();

            foreach (var MM in monthes)
            {
                foreach (var day in days)
                {
                    foreach (var hour in hours)
                    {
                        foreach (var ip in ips)
                        {
                            
                          var count=  bannerMetrikaInfos.Count(i => i.Ip == ip
                                                                           && i.Page == page
                                                                           && i.MM == MM
                                                                           && i.Dd == day
                                                                           && i.Hour == hour
                                                                             && i.BannerID == EnumKeys.bot_banner_id
                                                                       );


                            if (count > 0)
                            {
                                res.Add(new BannerMetrikaInfo
                                {
                                    Ip = ip,
                                    Url = Pages.ToStr(page),
                                    BannerID = EnumKeys.bot_banner_id,
                                    Time = new DateTime(bannerMetrikaInfos.First(i => i.MM == MM && i.Dd == day).Yyyy, MM, day, hour, 0, 0),
                                    Pokazov = count
                                });

                            }

                                }
                    }

                }
            }

            return res;
        }
    }
}
