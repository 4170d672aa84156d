/*
 * Names an engine and its language with versions, and creates IScriptEngine instances.
 */
namespace ZENVORIA.Scripting
{
    public interface IScriptEngineFactory
    {
        string EngineName { get; }
        string EngineVersion { get; }
        string LanguageName { get; }
        string LanguageVersion { get; }
        IScriptEngine CreateScriptEngine();
    }
}
