// Stands in for VideoOS.Platform.Data: the motion sequences of a camera of the simulated site.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoOS.Platform.Data
{
    public class DataType
    {
        public Guid Id { get; internal set; }

        public static class SequenceTypeGuids
        {
            public static readonly Guid MotionSequence = new Guid("5e000000-0000-0000-0000-000000000010");
        }
    }

    public class EventSequence
    {
        public DateTime StartDateTime { get; internal set; }
        public DateTime EndDateTime { get; internal set; }
    }

    public class SequenceData
    {
        public EventSequence EventSequence { get; internal set; }
    }

    public class SequenceDataSource
    {
        Item item;

        public SequenceDataSource(Item item)
        {
            this.item = item;
        }

        public List<DataType> GetTypes() =>
            item.Sequences.Any() ? new List<DataType> { new DataType { Id = DataType.SequenceTypeGuids.MotionSequence } } : new List<DataType>();

        /// <summary>
        /// Up to maxCountBefore sequences running within timeBefore of time (UTC), then up to
        /// maxCountAfter starting within timeAfter after it.
        /// </summary>
        public List<object> GetData(DateTime time, TimeSpan timeBefore, int maxCountBefore, TimeSpan timeAfter, int maxCountAfter)
        {
            var all = item.Sequences.OrderBy(s => s.StartDateTime).ToList();
            var before = all.Where(s => s.StartDateTime <= time && s.EndDateTime >= time - timeBefore).Reverse().Take(maxCountBefore).Reverse();
            var after = all.Where(s => s.StartDateTime > time && s.StartDateTime <= time + timeAfter).Take(maxCountAfter);
            return before.Concat(after).Select(s => (object)new SequenceData { EventSequence = s }).ToList();
        }

        public void Close() => item = null;
    }
}
