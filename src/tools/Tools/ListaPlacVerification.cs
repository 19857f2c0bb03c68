/*
 * Keeps a ListaPlac's history of entries in one string feature. The constructor loads the entries
 * from the feature into Items; callers add to Items and call Save, which rewrites the whole
 * string. Items are separated by SplitItem. Each item holds Time, Accepted, Verification and
 * Operator, in that order, separated by SplitField.
 */
using dorbenor.tools;
using Soneta.Business;
using Soneta.Place;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace dorbenor.tools.Tools
{
    public class ListaPlacVerification
    {
        const string SplitField = "(8^";
        const string SplitItem = "$|";
        public const string VerificationFeatureName = "Weryfikacja";
        private readonly ListaPlac _lista;

        public List<Item> Items { get; } = new List<Item>();

        public ListaPlacVerification(ListaPlac lista)
        {
            _lista = lista;
            Load(lista.Features.GetString(VerificationFeatureName));
        }

        private void Load(string value)
        {
            Items.Clear();
            // A null or empty feature gives no items. The time is read with the invariant culture
            // that Save writes it with.
            foreach (var l in (value ?? string.Empty).Split(new string[] { SplitItem }, StringSplitOptions.RemoveEmptyEntries))
            {
                var data = l.Split(new string[] { SplitField }, StringSplitOptions.RemoveEmptyEntries);
                var item = new Item
                {
                    Time = DateTime.Parse(data[0], CultureInfo.InvariantCulture),
                    Accepted = bool.Parse(data[1]),
                    Verification = bool.Parse(data[2]),
                    Operator = data[3]
                };
                Items.Add(item);
            }
        }

        public void Save()
        {
            string value = string.Empty;
            foreach (var l in Items)
            {
                // Example: an accepted, unverified item with operator "op1" gives the time
                // followed by "(8^True(8^False(8^op1", and bool.Parse reads True and False back.
                value += l.Time.ToString(CultureInfo.InvariantCulture)
                       + SplitField
                       + l.Accepted.ToString()
                       + SplitField
                       + l.Verification.ToString()
                       + SplitField
                       + l.Operator;
                // The separator is skipped only after the last item.
                if (Items.Last() != l) value += SplitItem;
            }
            _lista.Features[VerificationFeatureName] = value;
        }

        public class Item
        {
            public bool Verification { get; set; }
            public bool Accepted { get; set; }
            public DateTime Time { get; set; }
            public string Operator { get; set; }
        }
    }
}
