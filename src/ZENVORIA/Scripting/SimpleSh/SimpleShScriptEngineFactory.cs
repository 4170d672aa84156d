namespace ZENVORIA.Scripting.SimpleSh
{
    /// <summary>
    /// Describes SimpleSh, a small shell-like command language, and creates its engines.
    /// </summary>
    public class SimpleShScriptEngineFactory : IScriptEngineFactory
    {
        public string EngineName { get { return "SimpleSh"; } }
        public string EngineVersion { get { return "1.0"; } }
        public string LanguageName { get { return "simplesh"; } }
        public string LanguageVersion { get { return "1.0"; } }

        public IScriptEngine CreateScriptEngine()
        {
            return new SimpleShScriptEngine(this);
        }
    }
}
