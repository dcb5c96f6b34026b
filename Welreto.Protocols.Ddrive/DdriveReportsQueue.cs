/*
 * Buffers reports from the protocol in four FIFO queues, one each for cyclic measurements, errors,
 * status bits and unknown report text, so another thread can take them later. The observer
 * callbacks enqueue and the Dequeue methods remove. Every access to a queue and its limit happens
 * under a lock on that queue object. Each queue has its own limit, and once a queue grows past it
 * the oldest entries are dropped, both on enqueue and when a smaller limit is set.
 */
using System;
using System.Collections.Generic;

namespace Welreto.Protocols.Ddrive
{
    public class DdriveReportsQueue :
        IDdriveReportsObserver,
        IDdriveUnknownReportsObserver
    {
        /// <summary>
        /// No practical bound by default; a queue grows until its limit is lowered.
        /// </summary>
        public const int DefaultLimit =
            int.MaxValue;

        /// <summary>
        /// Entries are value copies, so the Dequeue methods can read them after leaving the lock.
        /// </summary>
        protected struct CyclicMeasurementEntry
        {
            public byte Slot;
            public float Value;

            public CyclicMeasurementEntry(byte slot, float value)
            {
                this.Slot = slot;
                this.Value = value;
            }
        }

        protected struct ErrorEntry
        {
            public byte Slot;
            public DdriveErrors Errors;

            public ErrorEntry(byte slot, DdriveErrors errors)
            {
                this.Slot = slot;
                this.Errors = errors;
            }
        }

        protected struct StatusEntry
        {
            public byte Slot;
            public DdriveStatusBits StatusBits;

            public StatusEntry(byte slot, DdriveStatusBits statusBits)
            {
                this.Slot = slot;
                this.StatusBits = statusBits;
            }
        }

        /// <summary>
        /// Each limit is paired with its queue and is read and changed in this class only while
        /// holding the lock on that queue.
        /// </summary>
        protected int _cyclicMeasurementLimit = DefaultLimit;
        protected Queue<CyclicMeasurementEntry> _cyclicMeasurementQueue =
            new Queue<CyclicMeasurementEntry>();
        

        protected int _errorLimit = DefaultLimit;
        protected Queue<ErrorEntry> _errorQueue =
            new Queue<ErrorEntry>();

        protected int _statusLimit = DefaultLimit;
        protected Queue<StatusEntry> _statusQueue =
            new Queue<StatusEntry>();

        protected int _unknownReportLimit = DefaultLimit;
        protected Queue<string> _unknownReportQueue =
            new Queue<string>();

        /// <summary>
        /// The count is a snapshot; other threads may enqueue or dequeue as soon as the lock is
        /// released.
        /// </summary>
        public int CyclicMeasurementCount
        {
            get
            {
                int itemCount;
                lock (_cyclicMeasurementQueue)
                {
                    itemCount =
                        _cyclicMeasurementQueue.Count;
                }
                return itemCount;
            }
        }
        public int CyclicMeasurementLimit
        {
            get
            {
                int queueLimit;
                lock (_cyclicMeasurementQueue)
                {
                    queueLimit =
                        _cyclicMeasurementLimit;
                }
                return queueLimit;
            }
            // Lowering the limit trims the queue at once: with 5 entries, a new limit of 2 keeps
            // the 2 newest. A negative value throws.
            set
            {
                lock (_cyclicMeasurementQueue)
                {
                    SetQueueLimit(
                        _cyclicMeasurementQueue,
                        ref _cyclicMeasurementLimit,
                        value);
                }
            }
        }

        public int ErrorCount
        {
            get
            {
                int itemCount;
                lock (_errorQueue)
                {
                    itemCount =
                        _errorQueue.Count;
                }
                return itemCount;
            }
        }
        public int ErrorLimit
        {
            get
            {
                int queueLimit;
                lock (_errorQueue)
                {
                    queueLimit =
                        _errorLimit;
                }
                return queueLimit;
            }
            set
            {
                lock (_errorQueue)
                {
                    SetQueueLimit(
                        _errorQueue,
                        ref _errorLimit,
                        value);
                }
            }
        }

        public int StatusCount
        {
            get
            {
                int itemCount;
                lock (_statusQueue)
                {
                    itemCount =
                        _statusQueue.Count;
                }
                return itemCount;
            }
        }
        public int StatusLimit
        {
            get
            {
                int queueLimit;
                lock (_statusQueue)
                {
                    queueLimit =
                        _statusLimit;
                }
                return queueLimit;
            }
            set
            {
                lock (_statusQueue)
                {
                    SetQueueLimit(
                        _statusQueue,
                        ref _statusLimit,
                        value);
                }
            }
        }

        public int UnknownReportCount
        {
            get
            {
                int itemCount;
                lock (_unknownReportQueue)
                {
                    itemCount =
                        _unknownReportQueue.Count;
                }
                return itemCount;
            }
        }
        public int UnknownReportLimit
        {
            get
            {
                int queueLimit;
                lock (_unknownReportQueue)
                {
                    queueLimit =
                        _unknownReportLimit;
                }
                return queueLimit;
            }
            set
            {
                lock (_unknownReportQueue)
                {
                    SetQueueLimit(
                        _unknownReportQueue,
                        ref _unknownReportLimit,
                        value);
                }
            }
        }

        /// <summary>
        /// Returns false, with slot 0 and value 0, when the queue is empty, rather than throwing.
        /// </summary>
        public bool DequeueCyclicMeasurement(out byte slot, out float value)
        {
            bool success =
                false;
            CyclicMeasurementEntry entry =
                new CyclicMeasurementEntry();

            lock (_cyclicMeasurementQueue)
            {
                if (_cyclicMeasurementQueue.Count > 0)
                {
                    entry =
                        _cyclicMeasurementQueue.Dequeue();
                    success = true;
                }
            }
            if (success)
            {
                slot = entry.Slot;
                value = entry.Value;
            }
            else
            {
                slot = 0;
                value = 0.0f;
            }
            return success;
        }

        /// <summary>
        /// Returns false, with slot 0 and DdriveErrors.None, when no error is queued.
        /// </summary>
        public bool DequeueError(out byte slot, out DdriveErrors errors)
        {
            bool success =
                false;
            ErrorEntry entry =
                new ErrorEntry();

            lock (_errorQueue)
            {
                if (_errorQueue.Count > 0)
                {
                    entry =
                        _errorQueue.Dequeue();
                    success = true;
                }
            }
            if (success)
            {
                slot = entry.Slot;
                errors = entry.Errors;
            }
            else
            {
                slot = 0;
                errors = DdriveErrors.None;
            }
            return success;
        }

        /// <summary>
        /// Returns false, with slot 0 and DdriveStatusBits.None, when no status is queued.
        /// </summary>
        public bool DequeueStatus(out byte slot, out DdriveStatusBits statusBits)
        {
            bool success =
                false;
            StatusEntry entry =
                new StatusEntry();

            lock (_statusQueue)
            {
                if (_statusQueue.Count > 0)
                {
                    entry =
                        _statusQueue.Dequeue();
                    success = true;
                }
            }
            if (success)
            {
                slot = entry.Slot;
                statusBits = entry.StatusBits;
            }
            else
            {
                slot = 0;
                statusBits = DdriveStatusBits.None;
            }
            return success;
        }
        /// <summary>
        /// The report is null and the result false when nothing is queued.
        /// </summary>
        public bool DequeueUnknownReport(out string report)
        {
            bool success =
                false;
            report =
                null;

            lock (_unknownReportQueue)
            {
                if (_unknownReportQueue.Count > 0)
                {
                    report =
                        _unknownReportQueue.Dequeue();
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Called by the protocol while it parses reports. The lock lets a consumer dequeue on
        /// another thread at the same time.
        /// </summary>
        public void UpdateCyclicMeasurement(object sender, byte slot, float value)
        {
            lock (_cyclicMeasurementQueue)
            {
                Enqueue(
                    _cyclicMeasurementQueue,
                    _cyclicMeasurementLimit,
                    new CyclicMeasurementEntry(
                        slot,
                        value));
            }
        }

        public void UpdateError(object sender, byte slot, DdriveErrors errors)
        {
            lock (_errorQueue)
            {
                Enqueue(
                    _errorQueue,
                    _errorLimit,
                    new ErrorEntry(
                        slot,
                        errors));
            }
        }

        public void UpdateStatus(object sender, byte slot, DdriveStatusBits statusBits)
        {
            lock (_statusQueue)
            {
                Enqueue(
                    _statusQueue,
                    _statusLimit,
                    new StatusEntry(
                        slot,
                        statusBits));
            }
        }

        public void UpdateUnknownReport(object sender, string report)
        {
            lock (_unknownReportQueue)
            {
                Enqueue(
                    _unknownReportQueue,
                    _unknownReportLimit,
                    report);
            }
        }

        /// <summary>
        /// Drops entries from the head, the oldest, until the count is within the limit; a limit of
        /// 0 empties the queue.
        /// </summary>
        protected void ApplyQueueLimit<T>(
            Queue<T> target,
            int limit)
        {
            if (target != null)
            {
                while (limit < target.Count &&
                    target.Count > 0)
                {
                    target.Dequeue();
                }
            }
        }
        /// <summary>
        /// Enqueues, then trims: with limit 2 holding a and b, adding c leaves b and c. Null
        /// entries, possible only for unknown report strings, are ignored.
        /// </summary>
        protected void Enqueue<T>(
            Queue<T> target,
            int limit,
            T entry)
        {
            if (target != null &&
                entry != null)
            {
                target.Enqueue(entry);
                ApplyQueueLimit<T>(target, limit);
            }
        }
        /// <summary>
        /// Validation comes first, so a negative value leaves both the limit and the queue
        /// unchanged. Otherwise the new limit is stored and the queue is trimmed to it.
        /// </summary>
        protected void SetQueueLimit<T>(
            Queue<T> target,
            ref int limit,
            int value)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "value");
            }
            limit = value;
            ApplyQueueLimit(target, limit);
        }
    }
}
