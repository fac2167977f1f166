/*
 * Times a code region: the constructor starts a stopwatch and logs entry, and Dispose logs the
 * elapsed milliseconds, so the region belongs inside a using block.
 */
using System;
using System.Diagnostics;
using Portable.Logger;

namespace Client.Windows.Common
{
    public class MeasureRegion : IDisposable
    {
        private Stopwatch _sw;
        private string _id;
        public MeasureRegion(string id)
        {
            _sw = new Stopwatch();
            _id = id;
            _sw.Start();
            Log.Debug("{0} enter", _id, null);
        }

        public void Dispose()
        {
            Log.Debug("{0} leave with {1} ms execution time", _id, _sw.ElapsedMilliseconds);
        }
    }
}
