/*
 * The local quarantine store as its clients reach it over remoting (RemotingActivator, type
 * SelraNix.ML.Quar.IQuar): store a quarantined message for its recipients, read a stored message,
 * list and delete its users' copies, take a paged snapshot, and run a store command ("quarinfo"
 * hands back an IQuarInfo).
 */
using System.Collections.Generic;
using System.IO;

namespace SelraNix.ML.Quar
{
    public interface IQuar
    {
        void AddQuarItem(string[] recipients, QuarItemProps props, string rawFile);

        void GetItemData(string id, ref Stream data);

        string[] GetQuarItemUsers(string id);

        bool DeleteQuarItem(string id, string user);

        IQuarSnapshot GetQuarSnapshot(int pageSize);

        void ExecCommand(string command, object param1, object param2, out object result);

        /// <summary>The id under which the store keeps a user's copies; null when the store holds none for that address.</summary>
        string GetUserId(string email);

        /// <summary>Every user that holds a copy of an item: user id to address.</summary>
        IDictionary<string, string> GetAllUsers();
    }

    /// <summary>Store figures, from ExecCommand("quarinfo").</summary>
    public interface IQuarInfo
    {
        int GetNumberItems();
    }

    /// <summary>Quarantined items, in pages of the snapshot's page size (pages count from 1).</summary>
    public interface IQuarSnapshot
    {
        int TotalItems { get; }

        int Pages { get; }

        QuarItemProps[] GetPage(int page);

        /// <summary>Keeps only the items that match every filter.</summary>
        void Generate(params Filter[] filters);
    }
}
