using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.ConsoleCommands
{
    /// <summary>
    /// The engine's debug console. A command line is its command name followed by arguments, e.g.
    /// "ui print_ui"; the module registered under the name gets the arguments. Queued lines run in
    /// the engine's update, after input, so a command sees the state of the current frame.
    /// </summary>
    public class SConsole
    {
        private EngineInstance engine;
        private ILogSystem Log;
        private Dictionary<string, IConsoleModule> modules;
        private Queue<string> pendingCommands;

        public SConsole(EngineInstance engine)
        {
            this.engine = engine;
            Log = engine.GetSystem<ILogSystem>();
            pendingCommands = new Queue<string>();
            modules = new Dictionary<string, IConsoleModule>()
            {
                { "ui", new UIInteractionModule(Log) }
            };
        }

        /// <summary>
        /// Queues a command line to run on the next update.
        /// </summary>
        public void QueueCommand(string commandLine)
        {
            pendingCommands.Enqueue(commandLine);
        }

        public void Update(GameTime deltaTime)
        {
            while (pendingCommands.Count > 0)
            {
                string[] tokens = pendingCommands.Dequeue().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0)
                {
                    continue;
                }

                if (!modules.TryGetValue(tokens[0], out IConsoleModule module))
                {
                    Log.LogWarning("Unknown console command {0}", tokens[0]);
                    continue;
                }

                string[] args = new string[tokens.Length - 1];
                Array.Copy(tokens, 1, args, 0, args.Length);
                module.Processs(engine, args);
            }
        }
    }
}
