using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System;
using ServiceStack;

namespace Extio3.Types
{
  /// <summary>
  /// A result with related results to add more information about the operation
  /// </summary>
  [DataContract, Serializable]
  [Api(Description = "A result with related results to add more information about the operation.")]
  public class AggregateResult : Result
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AggregateResult"/> class.
    /// </summary>
    /// <param name="result"></param>
    public AggregateResult(Result result) : base(result)
    {
      // The base constructor has already copied the value, source and details of this result, so
      // the single stacked entry and the aggregate's own fields agree.
      Results = new Stack<Result>();
      Results.Push(result);
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="AggregateResult"/> class.
    /// </summary>
    /// <param name="results"></param>
    public AggregateResult(IEnumerable<Result> results)
    {
      // Building a Stack from a sequence pushes the items in order, so the last item enumerated
      // ends up on top. Peek and later enumeration therefore see them in reverse.
      Results = new Stack<Result>(results);
      if (Results.Count == 1)
      {
        // With exactly one result, the aggregate mirrors that result. In that case no aggregated
        // failure value is produced and the details are not rebuilt.
        Value = Results.Peek().Value;
        Source = Results.Peek().Source;
        Details = Results.Peek().Details;
      }
      else
      {
        // An empty sequence also takes this branch. Because AreAllSuccess returns true for no
        // items, an empty aggregate is reported as a success.
        DetermineSuccess();
        CreateDetails();
      }
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="AggregateResult"/> class.
    /// </summary>
    /// <param name="result"></param>
    /// <param name="results"></param>
    public AggregateResult(Result result, IEnumerable<Result> results) : base(result)
    {
      // The reversed results go in first and the given result is pushed last, so it sits on top of
      // the stack.
      Results = new Stack<Result>(results);
      Results.Push(result);

      // When the sequence is empty, only the pushed result remains, and the values the base
      // constructor copied from it are kept.
      if (Results.Count > 1)
      {
        DetermineSuccess();
        CreateDetails();
      }
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="AggregateResult"/> class.
    /// </summary>
    public AggregateResult() 
    { 
      Results = new Stack<Result>();
      // The stack always holds at least one entry, so Peek and enumeration never meet an empty
      // collection from this constructor.
      Results.Push(new Result());
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="AggregateResult"/> class.
    /// </summary>
    /// <param name="value"></param>
    public AggregateResult(ResultValue value) : base(value) 
    {
      Results = new Stack<Result>();
      Results.Push(new Result(value));
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="AggregateResult"/> class.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="source"></param>
    public AggregateResult(ResultValue value, string source) : base(value, source) 
    {
      Results = new Stack<Result>();
      Results.Push(new Result(value, source));
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="AggregateResult"/> class.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="source"></param>
    /// <param name="details"></param>
    public AggregateResult(ResultValue value, string source, string details) : base(value, source, details) 
    {
      Results = new Stack<Result>();
      Results.Push(new Result(value, source, details));
    }


    /// <summary>
    /// Results belonging to a same aggregate result.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Results", Description = "The individual results.", IsRequired = true, AllowMultiple = true)]
    public Stack<Result> Results { get; private set; }


    /// <summary>
    /// Indicates whether all the results are considered a success or not.
    /// </summary>
    /// <param name="results"></param>
    /// <returns>If all the results are successful, returns true, false otherwise.</returns>
    public static bool AreAllSuccess(IEnumerable<Result> results)
    {
      // This method stops at the first failure. Calling it with an empty sequence returns true.
      foreach (Result result in results)
      {
        if (false == result.IsSuccess)
        {
          return false;
        }
      }
      return true;
    }


    /// <summary>
    /// Returns the string representation of the result.
    /// </summary>
    /// <returns>The string representation of the result.</returns>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      foreach (Result result in Results)
      {
        // Null entries are written as a marker line instead of throwing, so the output can still
        // be logged when the stack holds nulls.
        sb.AppendLine(result?.ToString() ?? "null result!");
      }
      // The trailing line break left by AppendLine is trimmed. A single result therefore yields
      // one line with no newline at the end.
      return sb.ToString().TrimEnd(Environment.NewLine.ToCharArray());
    }


    private void DetermineSuccess()
    {
      if (AreAllSuccess(Results))
      {
        Value = ResultValue.Success;
      }
      else
      {
        // Any single failure turns the whole aggregate into AggregatedFailure, whatever the other
        // results are.
        Value = ResultValue.AggregatedFailure;
      }
    }


    private void CreateDetails()
    {
      // When every result succeeds, the existing Details are kept. In a constructor that called
      // the base with a result, those are that result's details.
      if (false == AreAllSuccess(Results))
      {
        var sb = new StringBuilder();
        foreach (Result result in Results)
        {
          // Only failures whose details contain visible text are collected. Blank or
          // whitespace-only details are skipped.
          if ((false == result.IsSuccess) && (false == string.IsNullOrWhiteSpace(result.Details)))
          {
            sb.AppendLine(result.Details);
          }
        }
        // If no failing result has usable details, Details becomes an empty string rather than
        // null. Otherwise it ends with a line break after the last entry.
        Details = sb.ToString();
      }
    }
  }
}
