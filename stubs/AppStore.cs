// Stands in for the app store's billing service. Every purchase is answered unpaid, at once, unless a test set
// AnswerPaid; requests are recorded.
using System;
using System.Collections.Generic;

public static class AppStore
{
    /// <summary>Tests only: answer purchases paid.</summary>
    public static bool AnswerPaid { get; set; }

    /// <summary>Every product id asked for, in order.</summary>
    public static readonly List<string> Requests = new List<string>();

    /// <summary>Calls onResult before returning: true only when AnswerPaid.</summary>
    public static void Purchase(string productId, Action<bool> onResult)
    {
        Requests.Add(productId);
        onResult?.Invoke(AnswerPaid);
    }

    public static void Reset()
    {
        AnswerPaid = false;
        Requests.Clear();
    }
}
