// Stand-in for the RegistryUtils.RegistryMonitor component, which no package registry serves.
// Holds only the members that SystemZERO and SystemZERO_WPF call. A background thread reads the
// watched key's value names and values twice a second and raises RegChanged when they differ from
// the last reading.
using System;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace RegistryUtils
{
    public class RegistryMonitor : IDisposable
    {
        private const int PollInterval = 500;
        private readonly RegistryKey _registryKey;
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Thread _thread;

        public event EventHandler RegChanged;

        public RegistryMonitor(RegistryKey registryKey)
        {
            _registryKey = registryKey;
        }

        public bool IsMonitoring
        {
            get { return _thread != null; }
        }

        public void Start()
        {
            if (_thread != null)
                return;
            _stop.Reset();
            _thread = new Thread(Monitor) { IsBackground = true, Name = "RegistryMonitor " + _registryKey.Name };
            _thread.Start();
        }

        public void Stop()
        {
            if (_thread == null)
                return;
            _stop.Set();
            _thread.Join();
            _thread = null;
        }

        public void Dispose()
        {
            Stop();
            _stop.Close();
        }

        private void Monitor()
        {
            var last = ReadValues();
            while (!_stop.WaitOne(PollInterval))
            {
                var current = ReadValues();
                if (current == last)
                    continue;
                last = current;
                var handler = RegChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        private string ReadValues()
        {
            var values = new StringBuilder();
            try
            {
                foreach (var name in _registryKey.GetValueNames())
                    values.Append(name).Append('=').Append(_registryKey.GetValue(name)).Append('\n');
            }
            catch (Exception)
            {
                // A key deleted while watched reads as empty.
                values.Clear();
            }
            return values.ToString();
        }
    }
}
