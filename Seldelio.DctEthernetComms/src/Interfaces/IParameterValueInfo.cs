/*
 * Describes a parameter's value reading: number, value text, units, and the timestamp both as text
 * and as a TimeSpan. Later versions add a tag-validity flag and the Alt and Eng strings. The
 * collection holds version-1 entries with lookup by tag and bulk adding.
 */
using System;
using System.Collections.Generic;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IParameterValueInfo
    {
        long PNO { get; set; }
        string Value { get; set; }
        string Units { get; set; }
        string Timestamp { get; set; }
        TimeSpan Time_Stamp { get; }
    }

    public interface IParameterValueInfo1 : IParameterValueInfo
    {
        bool ValidTag { get; set; }
    }

    public interface IParameterValueInfo2 : IParameterValueInfo1
    {
        string Alt { get; set; }
        string Eng { get; set; }
    }

    public interface IParameterValueInfoCollection
    {
        List<IParameterValueInfo1> ParameterList { get; }

        IParameterValueInfo1 GetParameter(long tag);
        void AddParameters(List<IParameterValueInfo1> parameters);
    }
}
