// Replacement for KydlCore (the author's framework mod): the feature lifecycle (start / stop by setting).
using System;
using System.Collections.Generic;
using System.Linq;

namespace KydlCore.Core
{
    /// <summary>A part of a mod that the registry starts while it is enabled.</summary>
    public interface IFeature
    {
        /// <summary>Unique id within the registry.</summary>
        string Id { get; }

        /// <summary>Whether the feature should run now.</summary>
        bool IsEnabled();

        /// <summary>Starts the feature; true on success.</summary>
        bool Start();

        /// <summary>Stops the feature; true on success.</summary>
        bool Stop();
    }

    /// <summary>Outcome of a registry operation.</summary>
    public enum ResponseStatus
    {
        /// <summary>Everything done.</summary>
        Success,
        /// <summary>Refused, or a feature failed to start or stop.</summary>
        Failed,
        /// <summary>Entered again from inside a feature's own Start or Stop; nothing done.</summary>
        GuardFailed,
    }

    /// <summary>Status, value and reason of a registry operation.</summary>
    public sealed class OperationResponse<T>
    {
        internal OperationResponse(ResponseStatus status, T value, string reason)
        {
            Status = status;
            Value = value;
            Reason = reason;
        }

        /// <summary>The outcome.</summary>
        public ResponseStatus Status { get; }

        /// <summary>True when the outcome is Success.</summary>
        public bool IsSuccess => Status == ResponseStatus.Success;

        /// <summary>The result (for the registry: features added, started or stopped).</summary>
        public T Value { get; }

        /// <summary>Why it did not succeed; null on success.</summary>
        public string Reason { get; }

        /// <summary>"Status (value)" plus the reason when there is one.</summary>
        public override string ToString() => Status + " (" + Value + ")" + (Reason != null ? ": " + Reason : "");
    }

    /// <summary>Starts each registered feature while it is enabled and stops it otherwise.</summary>
    public sealed class FeatureRegistry
    {
        private readonly Action<string> _log;
        private readonly List<IFeature> _features = new List<IFeature>();
        private readonly HashSet<string> _running = new HashSet<string>();
        private bool _busy;

        /// <summary>Creates an empty registry writing its diagnostic lines to <paramref name="log"/>.</summary>
        public FeatureRegistry(Action<string> log)
        {
            _log = log;
        }

        /// <summary>Registers <paramref name="feature"/>; refused for an empty or already added id. Value = features registered.</summary>
        public OperationResponse<int> Add(IFeature feature)
        {
            string id = feature?.Id;
            if (string.IsNullOrEmpty(id) || _features.Any(f => f.Id == id))
            {
                return new OperationResponse<int>(ResponseStatus.Failed, _features.Count,
                    "feature '" + id + "' refused: " + (string.IsNullOrEmpty(id) ? "no id" : "already added"));
            }
            _features.Add(feature);
            _log?.Invoke("FeatureRegistry: added '" + id + "'");
            return new OperationResponse<int>(ResponseStatus.Success, _features.Count, null);
        }

        /// <summary>Starts each enabled feature that is not running and stops each running one that is not enabled. Value = features started or stopped.</summary>
        public OperationResponse<int> Refresh() => Apply("Refresh", f => f.IsEnabled());

        /// <summary>Stops every running feature. Value = features stopped.</summary>
        public OperationResponse<int> StopAll() => Apply("StopAll", f => false);

        /// <summary>Whether the feature <paramref name="id"/> is running.</summary>
        public bool IsRunning(string id) => id != null && _running.Contains(id);

        private OperationResponse<int> Apply(string operation, Func<IFeature, bool> wanted)
        {
            if (_busy)
            {
                return new OperationResponse<int>(ResponseStatus.GuardFailed, 0,
                    operation + " refused: called from inside a feature's Start or Stop");
            }
            _busy = true;
            int changed = 0;
            var failures = new List<string>();
            foreach (IFeature feature in _features)
            {
                try
                {
                    bool run = wanted(feature);
                    if (run == _running.Contains(feature.Id))
                    {
                        continue;
                    }
                    if (!(run ? feature.Start() : feature.Stop()))
                    {
                        failures.Add("'" + feature.Id + "' " + (run ? "Start" : "Stop") + " returned false");
                        continue;
                    }
                    if (run)
                    {
                        _running.Add(feature.Id);
                    }
                    else
                    {
                        _running.Remove(feature.Id);
                    }
                    changed++;
                    _log?.Invoke("FeatureRegistry: " + (run ? "started" : "stopped") + " '" + feature.Id + "'");
                }
                catch (Exception e)
                {
                    failures.Add("'" + feature.Id + "' threw " + e.GetType().Name + ": " + e.Message);
                }
            }
            _busy = false;
            return failures.Count == 0
                ? new OperationResponse<int>(ResponseStatus.Success, changed, null)
                : new OperationResponse<int>(ResponseStatus.Failed, changed, operation + ": " + string.Join("; ", failures));
        }
    }
}
