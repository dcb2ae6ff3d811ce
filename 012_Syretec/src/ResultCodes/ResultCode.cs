/*
 * Outcome codes for registry operations; Ok is zero and every failure kind has a nonzero value.
 */
namespace ResultCodes
{
    internal enum ResultCode
    {
        Ok = 0,
        Fail = 1,
        OpenTcpPortFail = 2,
        ClientAlreadyExist = 3,
        ExternalPortEAlreadyxist = 4,
        InternalPortAlreadyExist = 5,
        ExternalPortNotFound = 6,
        InternalPortNotFound = 7
    }
}
