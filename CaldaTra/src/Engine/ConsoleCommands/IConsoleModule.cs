/*
 * A console command module, run with the engine and the command's argument strings.
 */
namespace CaldaTra.Engine.ConsoleCommands;

public interface IConsoleModule
{
    void Processs(EngineInstance Engine, string[] args);
}
