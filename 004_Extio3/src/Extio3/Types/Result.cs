using System;
using System.Runtime.Serialization;
using System.Text;
using ServiceStack;

namespace Extio3.Types
{
  /// <summary>
  /// The outcome of an operation: a value, the place that produced it and optional details.
  /// </summary>
  [DataContract, Serializable]
  [Api(Description = "The outcome of an operation.")]
  public class Result
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="Result"/> class, as a success.
    /// </summary>
    public Result() : this(ResultValue.Success)
    {
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="Result"/> class.
    /// </summary>
    /// <param name="value"></param>
    public Result(ResultValue value) : this(value, null, null)
    {
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="Result"/> class.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="source"></param>
    public Result(ResultValue value, string source) : this(value, source, null)
    {
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="Result"/> class.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="source"></param>
    /// <param name="details"></param>
    public Result(ResultValue value, string source, string details)
    {
      Value = value;
      Source = source;
      Details = details;
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="Result"/> class with the value, source and
    /// details of another result. A null result gives a success.
    /// </summary>
    /// <param name="result"></param>
    public Result(Result result)
    {
      if (result != null)
      {
        Value = result.Value;
        Source = result.Source;
        Details = result.Details;
      }
      else
      {
        Value = ResultValue.Success;
      }
    }


    /// <summary>
    /// The outcome.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Value", Description = "The outcome.", IsRequired = true)]
    public ResultValue Value { get; set; }


    /// <summary>
    /// Where the result was produced (an operation name, a unit identifier...). May be null.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Source", Description = "Where the result was produced.", IsRequired = false)]
    public string Source { get; set; }


    /// <summary>
    /// Free text giving more information, such as an error message. May be null.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Details", Description = "More information about the result.", IsRequired = false)]
    public string Details { get; set; }


    /// <summary>
    /// Indicates whether the value is a success. <see cref="ResultValue.NoSettingsChange"/> counts
    /// as a success: nothing had to be done.
    /// </summary>
    [IgnoreDataMember]
    public bool IsSuccess
    {
      get
      {
        return (Value == ResultValue.Success) || (Value == ResultValue.NoSettingsChange);
      }
    }


    /// <summary>
    /// A result converts to its success; a null result is a failure.
    /// </summary>
    /// <param name="result"></param>
    public static explicit operator bool(Result result)
    {
      return result?.IsSuccess ?? false;
    }


    /// <summary>
    /// True when the result is a failure (or null).
    /// </summary>
    /// <param name="result"></param>
    public static bool operator !(Result result)
    {
      return !(result?.IsSuccess ?? false);
    }


    /// <summary>
    /// Returns the string representation of the result: the value, then the source and the
    /// details when present, for example "WebResponseEmpty (ConnectAsync): No response".
    /// </summary>
    /// <returns>The string representation of the result.</returns>
    public override string ToString()
    {
      var sb = new StringBuilder(Value.ToString());
      if (false == string.IsNullOrEmpty(Source))
      {
        sb.Append(" (").Append(Source).Append(')');
      }
      if (false == string.IsNullOrWhiteSpace(Details))
      {
        sb.Append(": ").Append(Details.Trim());
      }
      return sb.ToString();
    }
  }
}
