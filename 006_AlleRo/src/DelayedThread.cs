using System;
using System.Threading;

namespace AlleRo
{
    /// <summary>
    ///     Führt eine Aktion verzögert in einem eigenen Thread aus.
    ///     Jeder erneute Auslöser verschiebt den Ausführungszeitpunkt.
    /// </summary>
    public class DelayedThread
    {
        private DateTime _triggerTime;
        private Thread _checkingThread;
        private readonly Action _triggerAction;
        private int _sleepTime = 50;

        /// <summary>
        ///     Erstellt eine neue Instanz des <see cref="DelayedThread" />.
        /// </summary>
        /// <param name="triggerAction">Die auszuführende Aktion.</param>
        public DelayedThread(Action triggerAction)
        {
            _triggerAction = triggerAction;
        }

        /// <summary>
        ///     Löst die Aktion nach der angegebenen Anzahl an Millisekunden aus.
        /// </summary>
        /// <param name="ms">Die Verzögerung in Millisekunden.</param>
        public void TriggerInMs(int ms)
        {
            // Each call replaces the trigger time, so repeated triggers postpone the action.
            _triggerTime = DateTime.Now.AddMilliseconds(ms);
            if (_checkingThread == null)
            {
                // Only one polling thread runs at a time; later triggers only move _triggerTime.
                _checkingThread = new Thread(() =>
                {
                    DateTime firedTime;
                    do
                    {
                        do
                        {
                            // Polls every 50 ms, so the action fires up to about 50 ms after the
                            // trigger time.
                            Thread.Sleep(_sleepTime);
                        } while (!(DateTime.Now > _triggerTime));

                        firedTime = _triggerTime;
                        _triggerAction.Invoke();
                    } while (_triggerTime != firedTime);
                    // Cleared after the action has run, so the next trigger starts a new thread.
                    _checkingThread = null;
                });
                _checkingThread.Start();
            }
        }
    }
}
