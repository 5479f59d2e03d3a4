/*
 * Contract for a named, categorized configuration value held as strings, with a default value, a
 * reset to that default and a change event.
 */
namespace Carbon.Core
{
  public delegate void ConfigValueChangedDelegate();

  public enum ConfigWriterOptions
  {
    SerializeAll,
    SerializeNonDefaultOnly
  }

  public interface IConfigVar
  {
    event ConfigValueChangedDelegate ConfigValueChangedEvent;

    string GetCategory();
    string GetName();
    string GetFullName();
    string GetDescription();
    string GetValueAsString();
    string GetDefaultValueAsString();
    void SetValue(string valueAsString);
    void RegisterInitialValue(string initialValue);
    bool IsValueDefault();
    void ClearToDefault();
  }
}
