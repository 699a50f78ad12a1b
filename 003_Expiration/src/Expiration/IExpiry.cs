/*
 * Contract for reading a timestamp that may be null and writing one back.
 */
using System;

namespace Expiration;

public interface IExpiry
{
    System.Nullable<System.DateTimeOffset> ReadTimestamp();

    void WriteTimestamp(System.DateTimeOffset timestamp);
}
