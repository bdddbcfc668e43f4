/*
 * Registers custom JSON converters and runs JSON round trips through them. Each subclass instance
 * becomes a JavaScriptConverter for its own concrete type and, when it is constructed, adds itself
 * to a shared static registry. The static helpers build a fresh JavaScriptSerializer, hand it
 * every registered converter and lift the length limit. During conversion, the JsonClassAttribute
 * on the subclass and the JsonPropertyAttribute or ScriptIgnore on each public property decide key
 * names, null handling and which properties are skipped or written as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Web.Script.Serialization;
using System.Collections.ObjectModel;

namespace WarThunder
{
  public abstract class CustomJavaScriptSerializer : JavaScriptConverter
  {
    /// <summary>
    /// Maps each converter subclass type to the first instance constructed for it;
    /// ConvertersToRegister exposes the values to every serializer the helpers build.
    /// </summary>
    private static Dictionary<Type, CustomJavaScriptSerializer> convertersToRegister =
        new Dictionary<Type, CustomJavaScriptSerializer>();

    private static readonly object sync = new object();

    /// <summary>
    /// Registration is a side effect of construction: the first instance of a subclass reads its
    /// JsonClassAttribute and stores itself, while later instances of the same type return early
    /// before ClassAttribute is assigned.
    /// </summary>
    public CustomJavaScriptSerializer()
    {
      var theType = this.GetType();

      // already registered?
      if (convertersToRegister.ContainsKey(theType))
      {
        return;
      }

      // The check is repeated inside the lock so two threads building the same type cannot both
      // register it.
      lock (sync)
      {
        // already registered?
        if (convertersToRegister.ContainsKey(theType))
        {
          return;
        }

        // use the json class attribute if one is set, otherwise the defaults
        ClassAttribute =
            this.GetType().GetCustomAttributes(typeof(JsonClassAttribute), true).FirstOrDefault() as JsonClassAttribute
            ?? new JsonClassAttribute();

        convertersToRegister[theType] = this;
      }
    }

    public static IEnumerable<CustomJavaScriptSerializer> ConvertersToRegister
    {
      get
      {
        return convertersToRegister.Values;
      }
    }

    #region Serialize / Deserialize Static Helpers
    public static string JsonSerialize(object obj)
    {
      var serializer = new JavaScriptSerializer();

      serializer.RegisterConverters(ConvertersToRegister);

      // Raised to int.MaxValue so large payloads are not rejected by the serializer's default
      // length limit.
      serializer.MaxJsonLength = int.MaxValue;

      return serializer.Serialize(obj);
    }

    public static object JsonDeserialize(string input, Type targetType)
    {
      var serializer = new JavaScriptSerializer();

      serializer.RegisterConverters(ConvertersToRegister);

      serializer.MaxJsonLength = int.MaxValue;

      return serializer.Deserialize(input, targetType);
    }

    /// <summary>
    /// Typed wrapper: the non-generic overload does the work and the result is cast to T.
    /// </summary>
    public static T JsonDeserialize<T>(string input)
    {
      return (T)JsonDeserialize(input, typeof(T));
    }

    #endregion

    // provided properties on how to handle the serialization
    #region Properties
    protected JsonClassAttribute ClassAttribute { get; private set; }

    #endregion

    #region Public Methods
    public string ToJson()
    {
      // use the static method above
      return JsonSerialize(this);
    }
    #endregion

    #region Implements : JavaScriptConverter
    [ScriptIgnore]
    public override IEnumerable<Type> SupportedTypes
    {
      get
      {
        // Each converter claims only its own concrete type, so the serializer routes exactly
        // instances of that subclass here.
        return new ReadOnlyCollection<Type>(new List<Type>() { this.GetType() });
      }
    }

    public override IDictionary<string, object> Serialize(
        object obj,
        JavaScriptSerializer serializer)
    {

      // create the output dictionary
      Dictionary<string, object> result = new Dictionary<string, object>();

      // A null object yields an empty dictionary, which is written as "{}".
      if (obj == null) { return result; }

      BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public;

      // Properties are read from this converter's type; because SupportedTypes names only this
      // type, obj has the same properties.
      PropertyInfo[] properties = this.GetType().GetProperties(bindingFlags);

      foreach (PropertyInfo property in properties)
      {
        var keyValuePair = GetSerializedProperty(obj, property);

        // A null or empty key is how GetSerializedProperty signals that a property is omitted.
        if (!string.IsNullOrEmpty(keyValuePair.Key))
          result[keyValuePair.Key] = keyValuePair.Value;
      }

      return result;
    }

    public override object Deserialize(
        IDictionary<string, object> dictionary,
        Type type,
        JavaScriptSerializer serializer)
    {

      if (dictionary == null)
      {
        throw new ArgumentNullException("dictionary");
      }

      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      if (serializer == null)
      {
        throw new ArgumentNullException("serializer");
      }

      // this is the return value
      var result = Activator.CreateInstance(type);

      BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public;

      PropertyInfo[] properties = this.GetType().GetProperties(bindingFlags);

      // Properties whose key is absent from the dictionary keep whatever the parameterless
      // constructor gave them, so the target type needs a public parameterless constructor for
      // Activator.
      foreach (var property in properties)
      {
        SetDerializedProperty(result, property, dictionary, serializer);
      }

      return result;
    }
    #endregion

    #region Protected virtual methods
    /// <summary>
    /// Override to remove or alter the serialized representation of the property.
    /// </summary>
    protected virtual KeyValuePair<string, object> GetSerializedProperty(
      object obj,
      PropertyInfo property)
    {
      // The default pair has a null Key, which Serialize treats as "omit this property".
      KeyValuePair<string, object> ret = new KeyValuePair<string, object>();

      if (property == null || !property.CanRead)
      {
        return ret;
      }

      var value = property.GetValue(obj);

      // Null values are dropped unless the class attribute sets SerializeNullValues.
      if (value == null && !ClassAttribute.SerializeNullValues)
      {
        return ret;
      }

      var jProp = GetJsonPropertyAttribute(property);

      if (jProp == null || jProp.Ignored)
      {
        return ret;
      }

      // With UseToString the JSON holds the string form; SetDerializedProperty skips such
      // properties, so they are written but never read back.
      if (value != null && jProp.UseToString)
      {
        value = value.ToString();
      }

      // there might be a json property attribute - possibily with another name!

      string dictionaryKey = jProp.PropertyName;

      return new KeyValuePair<string, object>(dictionaryKey, value);
    }

    /// <summary>
    /// Override to alter how the serialized value is handled.
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="property"></param>
    /// <param name="dictionary"></param>
    /// <param name="serializer"></param>
    public virtual void SetDerializedProperty(
        object obj,
        PropertyInfo property,
        IDictionary<string, object> dictionary,
        JavaScriptSerializer serializer)
    {

      if (obj == null || property == null || !property.CanWrite ||
          dictionary == null || serializer == null)
      {
        return;
      }

      // there might be a json property attribute - possibily with another name!
      var jProp = GetJsonPropertyAttribute(property);

      if (jProp == null || jProp.Ignored)
      {
        return;
      }

      // UseToString properties are not restored and keep their constructed value.
      if (jProp.UseToString)
        return;

      var key = jProp.PropertyName;

      if (!dictionary.ContainsKey(key))
      {
        return;
      }

      // this is the serialized value
      var serialized = dictionary[key];

      // ConvertToType turns the raw JSON value (primitive, list or nested dictionary) into the
      // property's type, using the registered converters for nested custom types.
      object value = serializer.ConvertToType(serialized, property.PropertyType);

      property.SetValue(obj, value);
    }

    /// <summary>
    /// Reads the given property info's JsonProperty attribute.
    /// </summary>
    /// <param name="property">Target property info</param>
    /// <returns>The property's attribute, or a default one created for it if the property has none.</returns>
    protected JsonPropertyAttribute GetJsonPropertyAttribute(PropertyInfo property)
    {
      if (property == null)
      {
        throw new ArgumentNullException("property");
      }

      // try to get a json property attribute
      var customAttributes = property.GetCustomAttributes(true);

      JsonPropertyAttribute jsonProperty = null;
      bool forceScriptIgnore = false;

      foreach (var customAttribute in customAttributes)
      {
        // ScriptIgnore is OR-ed into Ignored below, so it wins even over a JsonPropertyAttribute
        // that sets Ignored to false.
        if (customAttribute is ScriptIgnoreAttribute)
        {
          forceScriptIgnore = true;
        }

        if (customAttribute is JsonPropertyAttribute)
        {
          jsonProperty = (JsonPropertyAttribute)customAttribute;
        }
      }

      // A property with no attribute gets the defaults: not ignored, no UseToString.
      JsonPropertyAttribute result = jsonProperty ?? new JsonPropertyAttribute();

      // overwrite scriptignore
      result.Ignored |= forceScriptIgnore;

      // allow for just serializing with ps.PropertyName
      if (String.IsNullOrWhiteSpace(result.PropertyName))
        result.PropertyName = property.Name;

      // lower the first letter as default if no ScriptName was given
      if (!ClassAttribute.DoNotLowerCaseFirstLetter && (jsonProperty == null ||
          String.IsNullOrWhiteSpace(jsonProperty.PropertyName)))
      {
        // Only names taken from the property name are lowered: "Speed" becomes "speed", while
        // [JsonProperty("Speed")] or DoNotLowerCaseFirstLetter keeps "Speed".
        var firstLetter = result.PropertyName.Substring(0, 1).ToLowerInvariant();

        // The length check keeps one-letter names working, so "X" becomes "x".
        if (result.PropertyName.Length > 1)
          firstLetter += result.PropertyName.Substring(1);

        result.PropertyName = firstLetter;
      }

      return result;
    }
    #endregion
  }

  /// <summary>
  /// Class-level options; both default to false, which means first letters are lowered and null
  /// values are dropped.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class JsonClassAttribute : Attribute
  {
    public bool DoNotLowerCaseFirstLetter { get; set; }
    public bool SerializeNullValues { get; set; }
  }

  /// <summary>
  /// Per-property options; the string constructor sets an explicit JSON key, which is then used as
  /// given with no lowercasing.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class JsonPropertyAttribute : Attribute
  {
    public bool Ignored { get; set; }
    public bool UseToString { get; set; }
    public string PropertyName { get; set; }

    public JsonPropertyAttribute(string propertyName) : this()
    {
      this.PropertyName = propertyName;
    }

    public JsonPropertyAttribute()
    {
      // empty
    }
  }
}
