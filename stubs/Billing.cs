// Stand-in for the in-app billing plug-in, written for this port: no payment can be made here, so
// a purchase answers Unpaid unless a test has set another answer. Every purchase is recorded.
using System;
using System.Collections.Generic;

namespace Billing
{
    public enum PurchaseAnswer { Paid, Cancelled, Unpaid }

    public static class Store
    {
        /// <summary>Every purchase in order, as "productId answer", e.g. "continue_1 Unpaid".</summary>
        public static readonly List<string> Purchases = new List<string>();

        static PurchaseAnswer answer = PurchaseAnswer.Unpaid;

        /// <summary>Tests only: the answer every later purchase gets.</summary>
        internal static void SetAnswer(PurchaseAnswer value) { answer = value; }

        public static void Purchase(string productId, Action<PurchaseAnswer> done)
        {
            PurchaseAnswer given = answer;
            Purchases.Add(productId + " " + given);
            done?.Invoke(given);
        }
    }
}
