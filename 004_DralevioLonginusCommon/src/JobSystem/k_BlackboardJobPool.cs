/*
 * Keeps a pool of jobs and their responses in a blackboard key store. Each job has one key under
 * Unsent, Sent or Responses, and a Version key is checked on construction. AddJobInfo stores a job
 * under Unsent and MarkAsSent moves it to Sent. AddResponse moves the job too if needed and stores
 * the response under Responses with the job record's expiration time. Readers search both job
 * groups; for a job past its timeout with no stored response they write and return a timeout error
 * response. Job and response handlers are matched by method-name prefix and called after the
 * blackboard lock is released.
 */
namespace Dralevio.Longinus.Common.JobSystem {
    using System;
    using System.Collections.Generic;
    using Collections.SpecializedT;
    using NLog;
    using System.Linq;
    using Dralevio.Common;


    public class k_BlackboardJobPool : IJobPool, IDisposable {
        /// <summary>
        /// Highest pool layout this code reads; a stored Version above it makes the constructor
        /// throw.
        /// </summary>
        public const int mi_Version = 1;
        /// <summary>
        /// Keys are built with k_BlackboardPath.Combine from one of these group names and a job id.
        /// </summary>
        private const string ms_ResponsesPath = "Responses";
        private const string ms_SentPath = "Sent";
        private const string ms_UnsentPath = "Unsent";
        private const string ms_VersionPath = "Version";



        /// <summary>
        /// Fetches the blackboard for as_KeyPrefix through the manager, then continues as the
        /// single-blackboard constructor.
        /// </summary>
        public k_BlackboardJobPool(IBlackboardManager ak_BlackboardManager, string as_KeyPrefix) :
            this(ak_BlackboardManager.Get(as_KeyPrefix)) {
        }

        public k_BlackboardJobPool(IBlackboard ak_Blackboard) {
            if (ak_Blackboard == null) {
                throw new ArgumentNullException("ak_Blackboard");
            }

            mk_Blackboard = ak_Blackboard;

            int li_Version;


            // A missing Version key, or one below 1, is written as 1; a newer version is refused,
            // so this code never reads a layout it does not know.
            if (!mk_Blackboard.TryGetValue(ms_VersionPath, out li_Version) ||
                li_Version < 1) {
                mk_Blackboard.SetValue(ms_VersionPath, 1);
            } else if (li_Version > mi_Version) {
                throw new Exception("Job pool in blackboard has newer version (" + li_Version +
                    ") than this blackboard implementation (" + mi_Version + ").");
            }
        }


        /// <summary>
        /// AddJobInfo rejects duplicate ids and MarkAsSent moves records, so a job sits under only
        /// one of Unsent or Sent; Unsent is tried first.
        /// </summary>
        public k_JobInfo GetJobInfo(string as_Id) {
            lock (mk_SyncRoot) {
                k_JobInfo lk_InfoOut;


                if (!mk_Blackboard.TryGetValue(k_BlackboardPath.Combine(ms_UnsentPath, as_Id), out lk_InfoOut)) {
                    mk_Blackboard.TryGetValue(k_BlackboardPath.Combine(ms_SentPath, as_Id), out lk_InfoOut);
                }

                return lk_InfoOut;
            }
        }


        public List<k_JobInfo> GetJobInfos(string as_MethodPrefix, e_JobStateSelection ae_StateSelection) {
            return (from lk_InfoResponse in GetJobInfoResponses(as_MethodPrefix, ae_StateSelection)
                    select lk_InfoResponse.JobInfo).ToList();
        }


        public k_JobInfoResponse GetJobInfoResponse(string as_Id) {
            lock (mk_SyncRoot) {
                // GetJobInfo takes mk_SyncRoot again; C# locks are reentrant, so this nested call
                // does not block.
                k_JobInfo lk_JobInfo = GetJobInfo(as_Id);


                if (lk_JobInfo == null) {
                    return null;
                } else {
                    k_Response lk_ResponseOut;


                    if (!mk_Blackboard.TryGetValue(k_BlackboardPath.Combine(ms_ResponsesPath, as_Id), out lk_ResponseOut)) {
                        // No stored response: a job past its timeout gets a timeout response
                        // written and returned, and any other job gets null.
                        lk_ResponseOut = CheckAndCreateTimeoutResponse(lk_JobInfo, lk_JobInfo.TimeoutDateUtc);
                    }

                    return new k_JobInfoResponse {JobInfo = lk_JobInfo, Response = lk_ResponseOut};
                }
            }
        }


        public List<k_JobInfoResponse> GetJobInfoResponses(string as_MethodPrefix, e_JobStateSelection ae_StateSelection) {
            lock (mk_SyncRoot) {
                IEnumerable<KeyValuePair<string, r_Expirable>> lk_JobPairs = null;


                switch (ae_StateSelection) {
                    case e_JobStateSelection.ResponseAvailable:
                    case e_JobStateSelection.All:
                        // ResponseAvailable reads both job groups and filters afterwards, because a job
                        // can only be known to have an answer once its Responses key is looked up.
                        lk_JobPairs = mk_Blackboard.FindAll(k_BlackboardPath.Combine(ms_UnsentPath, "*")).Concat(
                            mk_Blackboard.FindAll(k_BlackboardPath.Combine(ms_SentPath, "*")));
                        break;

                    case e_JobStateSelection.NotSent:
                        lk_JobPairs = mk_Blackboard.FindAll(k_BlackboardPath.Combine(ms_UnsentPath, "*"));
                        break;

                    case e_JobStateSelection.Sent:
                        lk_JobPairs = mk_Blackboard.FindAll(k_BlackboardPath.Combine(ms_SentPath, "*"));
                        break;

                    default:
                        throw new ArgumentException("Unknown ae_StateSelection", "ae_StateSelection");
                }

                // Response keys become bare job ids by dropping the group name and the one
                // character after it. Example: "Responses" is 9 characters, so Substring(10)
                // leaves the id that Job.Id is matched against.
                Dictionary<string, r_Expirable> lk_ResponsePairs = mk_Blackboard.
                    FindAll(k_BlackboardPath.Combine(ms_ResponsesPath, "*")).
                    ToDictionary(ar_Pair => ar_Pair.Key.Substring(ms_ResponsesPath.Length + 1), ar_Pair => ar_Pair.Value);
                List<k_JobInfoResponse> lk_InfoResponses = new List<k_JobInfoResponse>();


                foreach (KeyValuePair<string, r_Expirable> lk_JobPair in lk_JobPairs) {
                    k_JobInfo lk_JobInfo = (k_JobInfo)lk_JobPair.Value.Value;


                    // A null prefix matches every method; otherwise the job's method must start
                    // with it.
                    if (as_MethodPrefix == null || lk_JobInfo.Job.Method.StartsWith(as_MethodPrefix)) {
                        r_Expirable lr_RespRec;
                        k_Response lk_Response = null;


                        if (lk_ResponsePairs.TryGetValue(lk_JobInfo.Job.Id, out lr_RespRec)) {
                            lk_Response = (k_Response)lr_RespRec.Value;
                        } else {
                            // Here the timeout response gets the job record's blackboard
                            // expiration time, whereas the single-job lookups pass TimeoutDateUtc.
                            lk_Response = CheckAndCreateTimeoutResponse(lk_JobInfo, lk_JobPair.Value.ExpirationTime);
                        }

                        // Only ResponseAvailable drops jobs without an answer. The other selections
                        // return them with a null Response.
                        if (ae_StateSelection != e_JobStateSelection.ResponseAvailable || lk_Response != null) {
                            lk_InfoResponses.Add(new k_JobInfoResponse {
                                JobInfo = lk_JobInfo,
                                Response = lk_Response
                            });
                        }
                    }
                }

                return lk_InfoResponses;
            }
        }


        /// <summary>
        /// A stored response comes first; otherwise a timed-out job yields a new timeout response,
        /// and an unknown or still-running job yields null.
        /// </summary>
        public k_Response GetResponse(string as_Id) {
            lock (mk_SyncRoot) {
                k_Response lk_ResponseOut;


                if (mk_Blackboard.TryGetValue(k_BlackboardPath.Combine(ms_ResponsesPath, as_Id), out lk_ResponseOut)) {
                    return lk_ResponseOut;
                }

                k_JobInfo lk_JobInfo = GetJobInfo(as_Id);


                if (lk_JobInfo != null) {
                    return CheckAndCreateTimeoutResponse(lk_JobInfo, lk_JobInfo.TimeoutDateUtc);
                }
            }

            return null;
        }


        public List<k_Response> GetResponses(string as_MethodPrefix) {
            return (from lk_InfoResponse in GetJobInfoResponses(as_MethodPrefix, e_JobStateSelection.ResponseAvailable)
                    where lk_InfoResponse.Response != null
                    select lk_InfoResponse.Response).ToList();
        }


        /// <summary>
        /// Ids must be unique across Unsent and Sent; an id present only under Responses is not
        /// checked here.
        /// </summary>
        public void AddJobInfo(k_JobInfo ak_JobInfo, TimeSpan ar_InfoTimeout) {
            JobReceivedHandler lk_Handler = null;


            lock (mk_SyncRoot) {
                if (mk_Blackboard.ContainsKey(k_BlackboardPath.Combine(ms_UnsentPath, ak_JobInfo.Job.Id)) ||
                    mk_Blackboard.ContainsKey(k_BlackboardPath.Combine(ms_SentPath, ak_JobInfo.Job.Id))) {
                    throw new ArgumentException("Job with same id '" + ak_JobInfo.Job.Id + "' already exists.", "ak_JobInfo");
                }

                mk_Blackboard.Set(k_BlackboardPath.Combine(ms_UnsentPath, ak_JobInfo.Job.Id), ak_JobInfo, ar_InfoTimeout);
            }

            lock (mk_JobHandlers) {
                // Registered prefixes never overlap, so at most one can start the method name.
                // With none, FirstOrDefault yields a default pair whose Value is null.
                lk_Handler = mk_JobHandlers.FirstOrDefault(ar_Pair => ak_JobInfo.Job.Method.StartsWith(ar_Pair.Key)).Value;
            }

            // The handler runs outside both locks, so a slow handler does not hold up other pool
            // calls. Its exceptions are logged and not passed to the caller.
            if (lk_Handler != null) {
                try {
                    lk_Handler(ak_JobInfo.Job);
                } catch (Exception lr_Ex) {
                    Log.Error(lr_Ex, "Exception invoking job received handler: " + lr_Ex);
                }
            }
        }


        public void AddResponse(k_Response ak_Response) {
            ResponseReceivedHandler lk_Handler = null;
            k_JobInfo lk_JobInfo;


            lock (mk_SyncRoot) {
                // Moving the job to Sent first lets a response arrive for a job never marked sent;
                // for a job already under Sent it does nothing.
                MarkAsSent(ak_Response.Id);

                DateTime lr_ExpirationTime;


                if (!mk_Blackboard.TryGet(k_BlackboardPath.Combine(ms_SentPath, ak_Response.Id),
                        out lk_JobInfo, out lr_ExpirationTime)) {
                    throw new ArgumentOutOfRangeException("as_ResponseOutId", "Unknown job id.");
                }

                // The response gets the same expiration time as the job record.
                mk_Blackboard.Set(k_BlackboardPath.Combine(ms_ResponsesPath, ak_Response.Id), ak_Response, lr_ExpirationTime);
            }

            lock (mk_ResponseHandlers) {
                lk_Handler = mk_ResponseHandlers.FirstOrDefault(ar_Pair => lk_JobInfo.Job.Method.StartsWith(ar_Pair.Key)).Value;
            }

            if (lk_Handler != null) {
                try {
                    lk_Handler(lk_JobInfo.Job, ak_Response);
                } catch (Exception lr_Ex) {
                    Log.Error(lr_Ex, "Exception invoking response received handler: " + lr_Ex.Message);
                }
            }
        }


        /// <summary>
        /// Copies the stored record, value and expiration time together, to the Sent key and then
        /// removes the Unsent key. Returns false when the job is not under Unsent, including when
        /// it was already sent.
        /// </summary>
        public bool MarkAsSent(string as_Id) {
            lock (mk_SyncRoot) {
                r_Expirable lk_InfoOut;


                if (!mk_Blackboard.TryGetValue(k_BlackboardPath.Combine(ms_UnsentPath, as_Id), out lk_InfoOut)) {
                    return false;
                }

                //Just move record to new location
                mk_Blackboard[k_BlackboardPath.Combine(ms_SentPath, as_Id)] = lk_InfoOut;
                mk_Blackboard.Remove(k_BlackboardPath.Combine(ms_UnsentPath, as_Id));
            }

            return true;
        }


        public bool RemoveJob(string as_Id) {
            lock (mk_SyncRoot) {
                // The non-short-circuit | makes all three removals run; the result is true if any
                // key was removed.
                return mk_Blackboard.Remove(k_BlackboardPath.Combine(ms_UnsentPath, as_Id)) |
                    mk_Blackboard.Remove(k_BlackboardPath.Combine(ms_SentPath, as_Id)) |
                    mk_Blackboard.Remove(k_BlackboardPath.Combine(ms_ResponsesPath, as_Id));
            }
        }


        public void RegisterJobHandler(string as_MethodPrefix, JobReceivedHandler ak_JobHandler) {
            if (as_MethodPrefix == null) {
                throw new ArgumentNullException("as_MethodPrefix");
            }

            if (ak_JobHandler == null) {
                throw new ArgumentNullException("ak_JobHandler");
            }

            lock (mk_JobHandlers) {
                // Two prefixes overlap when either starts with the other. Example: "Job." and
                // "Job.Copy" clash, and an empty prefix clashes with every other one; so at most
                // one handler ever matches a method.
                string ls_OverlapMethod = mk_JobHandlers.FirstOrDefault(ar_Pair =>
                        ar_Pair.Key.StartsWith(as_MethodPrefix) || as_MethodPrefix.StartsWith(ar_Pair.Key)).Key;


                if (ls_OverlapMethod != null) {
                    throw new ArgumentException("JobHandler for prefix '" + as_MethodPrefix + "' would overlap existing " +
                        "prefix '" + ls_OverlapMethod + ".", "as_MethodPrefix");
                }

                mk_JobHandlers.AddLast(new KeyValuePair<string, JobReceivedHandler>(as_MethodPrefix, ak_JobHandler));
            }
        }


        public void RegisterResponseHandler(string as_MethodPrefix, ResponseReceivedHandler ak_ResponseHandler) {
            if (as_MethodPrefix == null) {
                throw new ArgumentNullException("as_MethodPrefix");
            }

            if (ak_ResponseHandler == null) {
                throw new ArgumentNullException("ak_ResponseHandler");
            }

            lock (mk_ResponseHandlers) {
                // Same overlap rule as for job handlers, kept separately for response handlers.
                string ls_OverlapMethod = mk_ResponseHandlers.FirstOrDefault(ar_Pair =>
                        ar_Pair.Key.StartsWith(as_MethodPrefix) || as_MethodPrefix.StartsWith(ar_Pair.Key)).Key;


                if (ls_OverlapMethod != null) {
                    throw new ArgumentException("ResponseHandler for prefix '" + as_MethodPrefix + "' would overlap existing " +
                        "prefix '" + ls_OverlapMethod + ".", "as_MethodPrefix");
                }

                mk_ResponseHandlers.AddLast(new KeyValuePair<string, ResponseReceivedHandler>(as_MethodPrefix, ak_ResponseHandler));
            }
        }


        /// <summary>
        /// Removes every registration of the handler, whatever its prefix, and reports whether any
        /// was removed.
        /// </summary>
        public bool UnregisterJobHandler(JobReceivedHandler ak_JobHandler) {
            if (ak_JobHandler == null) {
                throw new ArgumentNullException("ak_JobHandler");
            }

            lock (mk_JobHandlers) {
                int li_OldCount = mk_JobHandlers.Count;
                LinkedListNode<KeyValuePair<string, JobReceivedHandler>> lk_Node = mk_JobHandlers.First;


                while (lk_Node != null) {
                    if (lk_Node.Value.Value != ak_JobHandler) {
                        lk_Node = lk_Node.Next;
                    } else {
                        // The next node is read before removal, because a removed node no longer
                        // links into the list.
                        LinkedListNode<KeyValuePair<string, JobReceivedHandler>> lk_RemovedNode = lk_Node;


                        lk_Node = lk_Node.Next;
                        mk_JobHandlers.Remove(lk_RemovedNode);
                    }
                }

                return mk_JobHandlers.Count < li_OldCount;
            }
        }


        /// <summary>
        /// Same walk as UnregisterJobHandler, over the response handlers.
        /// </summary>
        public bool UnregisterResponseHandler(ResponseReceivedHandler ak_ResponseHandler) {
            if (ak_ResponseHandler == null) {
                throw new ArgumentNullException("ak_ResponseHandler");
            }

            lock (mk_ResponseHandlers) {
                int li_OldCount = mk_ResponseHandlers.Count;
                LinkedListNode<KeyValuePair<string, ResponseReceivedHandler>> lk_Node = mk_ResponseHandlers.First;


                while (lk_Node != null) {
                    if (lk_Node.Value.Value != ak_ResponseHandler) {
                        lk_Node = lk_Node.Next;
                    } else {
                        LinkedListNode<KeyValuePair<string, ResponseReceivedHandler>> lk_RemovedNode = lk_Node;


                        lk_Node = lk_Node.Next;
                        mk_ResponseHandlers.Remove(lk_RemovedNode);
                    }
                }

                return mk_ResponseHandlers.Count < li_OldCount;
            }
        }


        /// <summary>
        /// The pool disposes the blackboard it was given; a second call finds mk_Blackboard null
        /// and returns.
        /// </summary>
        public void Dispose() {
            if (mk_Blackboard == null) {
                return;
            }

            mk_Blackboard.Dispose();
            mk_Blackboard = null;
        }


        /// <summary>
        /// Builds a timeout error only when TimeoutDateUtc is not in the future. It is stored under
        /// Responses with ar_ResponseExpirationDate, so later lookups find it as an ordinary
        /// response instead of building a new one.
        /// </summary>
        private k_Response CheckAndCreateTimeoutResponse(k_JobInfo ak_JobInfo, DateTime ar_ResponseExpirationDate) {
            if (ak_JobInfo.TimeoutDateUtc <= DateTime.UtcNow) {
                k_Response lk_Response = new k_Response {
                    Id = ak_JobInfo.Job.Id,
                    Error = new k_Error {
                        Data = null,
                        Code = -31099,
                        Message = "Request timed out."
                    }
                };

                mk_Blackboard.Set(k_BlackboardPath.Combine(ms_ResponsesPath, ak_JobInfo.Job.Id), lk_Response,
                    ar_ResponseExpirationDate);

                return lk_Response;
            } else {
                return null;
            }
        }


        private static Logger Log = LogManager.GetCurrentClassLogger();
        private IBlackboard mk_Blackboard;
        /// <summary>
        /// Guards blackboard calls in the lookup and update methods. The handler lists are locked
        /// on themselves, and no method holds both locks at once.
        /// </summary>
        private object mk_SyncRoot = new object();
        /// <summary>
        /// Prefix and handler pairs in registration order; no two prefixes overlap.
        /// </summary>
        private LinkedList<KeyValuePair<string, JobReceivedHandler>> mk_JobHandlers = new LinkedList<KeyValuePair<string, JobReceivedHandler>>();
        private LinkedList<KeyValuePair<string, ResponseReceivedHandler>> mk_ResponseHandlers =
            new LinkedList<KeyValuePair<string, ResponseReceivedHandler>>();
    }
}
