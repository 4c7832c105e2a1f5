/*
 * Runs the agent's polling loop; Ctrl+C is cancelled and calls stop instead of ending the process
 * at once.
 */
using System;

namespace Obdevo
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var jaldaVio = new JaldaVio();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; jaldaVio.stop(); };
            jaldaVio.startPolling();
        }
    }
}
