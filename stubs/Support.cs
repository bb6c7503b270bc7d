// Stand-in for the host framework's support libraries (Syrofen.Support.*): id collections, array
// helpers and user notifications.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syrofen.Support.Support
{
    public class HmIDCollection : List<int>
    {
        public HmIDCollection(IEnumerable<int> ids) : base(ids)
        {
        }
    }
}

namespace Syrofen.Support.Library
{
    public static class ArrayLibrary
    {
        /// <summary>The elements of the first array followed by those of the second.</summary>
        public static T[] Combine<T>(T[] first, T[] second) => first.Concat(second).ToArray();
    }
}

namespace Syrofen.Support.User
{
    public interface IUserNotification
    {
        int ElementID { get; }
        Enum MessageKey { get; }
        int MessageID { get; }
        string ErrorSource { get; }
    }
}
