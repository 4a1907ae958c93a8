/*
 * Internal contract exposing, through GetWrappedType, the Type an implementer wraps.
 */
using System;

namespace Mivavia.Taskrunner
{
    internal interface IPluginSupportInternal
    {
        Type GetWrappedType();
    }
}
