/*
 * Replaces identifying text in a loaded briefcase with values drawn from three mock lists
 * (personnel, comments, contacts), which are read from embedded JSON resources when an instance is
 * built. The constructor shuffles the personnel list once. Anonymize(BriefcaseData) then pairs
 * real personnel with mock entries by position and fills object, event and image fields with
 * randomly picked mock values. The personnel pass must run before the event pass, because it
 * records the personnel count that bounds event owner picks. It also writes each real initial into
 * the paired mock's AnonymizedInit, which GetInit later reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Newtonsoft.Json;

namespace LorreLio.Repositories
{

    public class Anonymizer
    {
        #region Members
        /// <summary>
        /// Holds the shuffled mock personnel; after a personnel pass, positions 0..N-1 are paired
        /// with the first N real personnel.
        /// </summary>
        private readonly List<MockPersonnel> _psource;
        private readonly List<MockComment> _csource;
        private readonly List<MockContact> _tsource;

        private readonly Random _rnd = new Random();
        /// <summary>
        /// Exclusive upper bound for event owner picks; stays 0 when the briefcase had no personnel
        /// list.
        /// </summary>
        private int _personnelCount;
        #endregion

        public Anonymizer()
        {
            _psource = JsonConvert.DeserializeObject<List<MockPersonnel>>(GetPersonnelJson());
            _csource = JsonConvert.DeserializeObject<List<MockComment>>(GetCommentsJson());
            _tsource = JsonConvert.DeserializeObject<List<MockContact>>(GetContactsJson());
            // The pairing with real personnel is positional, so the shuffle is what varies which
            // mock entry each person receives.
            Shuffle(_psource);
        }

        #region static members
        /// <summary>
        /// Shared by all instances through RandomString and the Get* pickers, separate from the
        /// per-instance _rnd used by Shuffle and the passes.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// Each of the length characters is picked independently from 36 uppercase letters and
        /// digits; 0 gives an empty string and a negative length makes Enumerable.Repeat throw.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
                .Select(s => s[GetNextRnd(s.Length)]).ToArray());
        }

        private static int GetNextRnd(int len)
        {
            return random.Next(len);
        }
        #endregion

        /// <summary>
        /// In-place Fisher-Yates shuffle: for 3 items, n=2 swaps index 2 with one of 0..2, then n=1
        /// swaps index 1 with 0 or 1, making every order equally likely.
        /// </summary>
        private void Shuffle(List<MockPersonnel> list)
        {
            var n = list.Count;
            while (n > 1)
            {
                n--;
                int k = _rnd.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        #region Properties
        public List<MockPersonnel> Psource => _psource;

        public List<MockComment> Csource => _csource;

        public List<MockContact> Tsource => _tsource;
        #endregion

        #region Getters
        /// <summary>
        /// If the manifest name does not match an embedded resource, GetManifestResourceStream
        /// returns null and the StreamReader constructor throws.
        /// </summary>
        private string GetPersonnelJson()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "LorreLio.Repositories.MockPersonnel.json";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private string GetCommentsJson()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "LorreLio.Repositories.MockComments.json";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private string GetContactsJson()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "LorreLio.Repositories.MockContacts.json";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
        #endregion

        #region Anonymize

        /// <summary>
        /// Changes dest in place; every collection pass returns early on a null list.
        /// </summary>
        public void Anonymize(BriefcaseData dest)
        {
            if (dest.CoreData.CodeTablesData.Personnels != null)
            {
                _personnelCount = dest.CoreData.CodeTablesData.Personnels.Count;
                Anonymize(dest.CoreData.CodeTablesData.Personnels);
            }

            Anonymize(dest.CollectionData.CollObjects);
            Anonymize(dest.CollectionData.CollEvents);
            Anonymize(dest.CollectionData.CollImages);
        }

        /// <summary>
        /// Saves the real PersInit into the paired mock's AnonymizedInit before overwriting
        /// initials, name, email and phone. More personnel than mock entries makes the indexer
        /// throw partway through, with earlier records already changed.
        /// </summary>
        private void Anonymize(IList<Personnel> dest)
        {
            if (dest == null) return;

            var c = 0;
            foreach (var personnel in dest)
            {
                _psource[c].AnonymizedInit = personnel.PersInit;

                personnel.PersInit = _psource[c].Init;
                personnel.LogonInit = _psource[c].Init;
                personnel.FullName = _psource[c].FullName;
                personnel.EMail = _psource[c].EMail;
                personnel.Phone = _psource[c].Phone;

                ++c;
            }
        }

        /// <summary>
        /// Each Get* picker draws through the shared static Random and returns the first entry if
        /// anything throws.
        /// </summary>
        public string GetComment()
        {
            try
            {
                return _csource[GetNextRnd(_csource.Count)].Comment;
            }
            catch
            {
                return _csource[0].Comment;
            }
        }

        public string GetFullName()
        {
            try
            {
                return _psource[GetNextRnd(_psource.Count)].FullName;
            }
            catch
            {
                return _psource[0].FullName;
            }
        }

        /// <summary>
        /// AnonymizedInit is set only on entries paired by a personnel pass; other entries return
        /// whatever deserialization left there.
        /// </summary>
        public string GetInit()
        {
            try
            {
                return _psource[GetNextRnd(_psource.Count)].AnonymizedInit;
            }
            catch
            {
                return _psource[0].AnonymizedInit;
            }
        }

        public MockPersonnel GetPerson()
        {
            try
            {
                return _psource[GetNextRnd(_psource.Count)];
            }
            catch
            {
                return _psource[0];
            }
        }

        /// <summary>
        /// Same positional pairing as the personnel pass, but only initials and full name change.
        /// </summary>
        private void Anonymize(IList<UserAuth> dest)
        {
            if (dest == null)
                return;

            var c = 0;
            foreach (var login in dest)
            {
                _psource[c].AnonymizedInit = login.PersInit;

                login.PersInit = _psource[c].Init;
                login.FullName = _psource[c].FullName;

                ++c;
            }
        }

        private void Anonymize(IList<CollObject> dest)
        {
            if (dest == null)
                return;

            foreach (var collObject in dest)
            {
                int c;
                // Blank or single-character values are kept.
                if (!string.IsNullOrWhiteSpace(collObject.DetPerson) && collObject.DetPerson.Length > 1)
                {
                    c = _rnd.Next(0, _psource.Count - 1);
                    collObject.DetPerson = _psource[c].FirstAndLastName;
                }

                // Comments and origin names are replaced only when non-blank, so empty fields stay
                // empty.
                if (!string.IsNullOrWhiteSpace(collObject.Comment))
                {
                    c = _rnd.Next(0, _csource.Count - 1);
                    collObject.Comment = _csource[c].Comment;
                }

                if (!string.IsNullOrWhiteSpace(collObject.OriginName))
                {
                    c = _rnd.Next(0, _tsource.Count - 1);
                    collObject.OriginName = _tsource[c].ContactName;
                }

                if (collObject.CollItems == null) continue;

                foreach (var item in collObject.CollItems)
                {
                    // StatusPerson is overwritten on every item, even where it was empty.
                    c = _rnd.Next(0, _psource.Count - 1);
                    item.StatusPerson = _psource[c].FullName;

                    if (!string.IsNullOrWhiteSpace(item.Comment))
                    {
                        c = _rnd.Next(0, _csource.Count - 1);
                        item.Comment = _csource[c].Comment;
                    }

                    if (!string.IsNullOrWhiteSpace(item.PropComment))
                    {
                        c = _rnd.Next(0, _csource.Count - 1);
                        item.PropComment = _csource[c].Comment;
                    }
                }
            }
        }

        private void Anonymize(IList<CollEvent> dest)
        {
            try
            {
                if (dest == null)
                    return;

                foreach (var collEvent in dest)
                {
                    // Because _personnelCount is an exclusive bound, the pick lands on a mock
                    // whose Init was just given to a real personnel, so OwnerInit matches an
                    // anonymized PersInit; with no personnel the bound is 0 and index 0 is always
                    // used.
                    var c = _rnd.Next(0, _personnelCount);
                    collEvent.OwnerInit = _psource[c].Init;

                    // Drawn before the blank check, so entries get this comment even when the
                    // event's own blank comment is left alone.
                    c = _rnd.Next(0, _csource.Count - 1);
                    if (!string.IsNullOrWhiteSpace(collEvent.Comment))
                    {
                        collEvent.Comment = _csource[c].Comment;
                    }

                    // Every entry receives the comment at the current index c, which is always
                    // an index into the comment list.
                    foreach (var collEventEntry in collEvent.EventEntries)
                    {
                        collEventEntry.Comment = _csource[c].Comment;
                    }
                }
            }
            catch
            {
                // an incomplete pass must not go out silently
                throw;
            }
        }

        private void Anonymize(IList<Image> dest)
        {
            if (dest == null)
                return;

            foreach (var image in dest)
            {
                // Provider is always replaced; the comment only when non-blank.
                var c = _rnd.Next(0, _psource.Count - 1);
                image.Provider = _psource[c].FirstAndLastName;

                if (!string.IsNullOrWhiteSpace(image.Comment))
                {
                    c = _rnd.Next(0, _csource.Count - 1);
                    image.Comment = _csource[c].Comment;
                }
            }
        }
        #endregion Anonymize
    }
}
