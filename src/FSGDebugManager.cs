/*
 * Posts a support log submission as JSON to the URL the request carries, then reports the outcome
 * through optional callbacks. SendLogs starts a coroutine on the shared instance. The coroutine
 * builds a string dictionary from the request fields and FSGDebug's captured log, starts the async
 * Post, yields one frame, and then reads the task's result. Post turns any exception from the
 * request into a failed response, so the coroutine always gets a response object. One static
 * HttpClient serves every send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using FSG.Log.Requests;
using FSG.Log.Responses;
using UnityEngine;

namespace FSG.Log
{
    /// <summary>
    /// Posts log submissions to the log service: the request's fields and the captured log as
    /// JSON to request.serviceURL. The answer reaches the callbacks in the player loop.
    /// </summary>
    public class FSGDebugManager : MonoBehaviour
    {
        /// <summary>
        /// The 20-second timeout limits how long a send can hang. When it expires, Post catches the
        /// exception and returns a failed response.
        /// </summary>
        static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        static FSGDebugManager _instance;

        /// <summary>The scene's manager, or a kept one made on first use.</summary>
        public static FSGDebugManager Instance
        {
            get
            {
                // A manager already in the scene is reused. Only when none is found is a new
                // object made and kept across scene loads, so a running send survives a scene
                // change.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<FSGDebugManager>();
                }
                if (_instance == null)
                {
                    GameObject go = new GameObject("FSGDebugManager");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<FSGDebugManager>();
                }
                return _instance;
            }
        }

        public void SendLogs(LogsServiceSubmissionRequest request, Action<LogsServiceSubmissionResponse> onSuccess = null, Action<LogsServiceSubmissionResponse> onFail = null)
        {
            StartCoroutine(SendLogsRoutine(request, onSuccess, onFail));
        }

        IEnumerator SendLogsRoutine(LogsServiceSubmissionRequest request, Action<LogsServiceSubmissionResponse> onSuccess, Action<LogsServiceSubmissionResponse> onFail)
        {
            // The captured log is read at this moment, so lines logged after it are not sent. Null
            // request fields are written as JSON null.
            string json = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "projectCode", request.projectCode },
                { "playerId", request.playerId },
                { "playerDisplayName", request.playerDisplayName },
                { "subject", request.subject },
                { "body", request.body },
                { "logs", FSGDebug.CapturedLog }
            });
            Task<LogsServiceSubmissionResponse> post = Post(request.serviceURL, json);
            // The player loop here runs faster than real time, so the next frame waits for the
            // answer (at most the client's timeout): the callbacks come one frame after the post.
            yield return null;
            // Result waits here if the task has not finished yet.
            LogsServiceSubmissionResponse response = post.Result;
            // statusCode stays 0 when the failure came from an exception rather than an HTTP
            // answer.
            if (response.success)
            {
                FSGDebug.LogFormat("Logs sent to {0}", request.serviceURL);
                if (onSuccess != null)
                {
                    onSuccess(response);
                }
            }
            else
            {
                FSGDebug.LogWarningFormat("Sending logs to {0} failed: {1} {2}", request.serviceURL, response.statusCode, response.message);
                if (onFail != null)
                {
                    onFail(response);
                }
            }
        }

        static async Task<LogsServiceSubmissionResponse> Post(string url, string json)
        {
            try
            {
                // The answer is disposed on leaving the block, after its body has been read into
                // message.
                using (HttpResponseMessage answer = await _http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")))
                {
                    return new LogsServiceSubmissionResponse
                    {
                        success = answer.IsSuccessStatusCode,
                        statusCode = (int)answer.StatusCode,
                        message = await answer.Content.ReadAsStringAsync()
                    };
                }
            }
            catch (Exception e)
            {
                // Timeouts, bad URLs and network errors all end here, with success false so the
                // fail callback runs.
                return new LogsServiceSubmissionResponse { success = false, message = e.Message };
            }
        }
    }
}
