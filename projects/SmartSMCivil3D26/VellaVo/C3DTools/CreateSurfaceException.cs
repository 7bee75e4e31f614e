/*
 * Exception thrown when a volume surface's style id cannot be resolved.
 */
using System;

namespace VellaVo.C3DTools
{
    public class CreateSurfaceException : ApplicationException
    {
        public CreateSurfaceException(string message) : base(message) { }
    }
}
