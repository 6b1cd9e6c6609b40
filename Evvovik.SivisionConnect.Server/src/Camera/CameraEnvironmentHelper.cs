/*
 * Hides the reference client's identifier. The key, Guid and nullable Guid overloads each swap
 * CameraEnvironment.ReferenceClientKey's Id for Guid.Empty and return every other value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvovik.SivisionConnect.Server.Camera
{
    internal static class CameraEnvironmentHelper
    {
        public static ClientKey Mask(this ClientKey clientKey)
        {
            if (clientKey == null)
            {
                return null;
            }
            if (clientKey == CameraEnvironment.ReferenceClientKey)
            {
                // A new key is built that keeps the reference client's Name and blanks only its
                // Id.
                return new ClientKey(Guid.Empty, clientKey.Name);
            }
            return clientKey;
        }

        public static ClientKey[] Mask(this IEnumerable<ClientKey> items)
        {
            if (items == null)
            {
                return null;
            }
            // Null elements stay null, because the single-key overload returns null for them.
            return items.Select(item => item.Mask()).ToArray();
        }

        public static Guid Mask(this Guid clientId)
        {
            if (clientId == CameraEnvironment.ReferenceClientKey.Id)
            {
                return Guid.Empty;
            }
            return clientId;
        }

        public static Guid? Mask(this Guid? clientId)
        {
            // A null clientId fails the lifted comparison and is returned as null.
            if (clientId == CameraEnvironment.ReferenceClientKey.Id)
            {
                return Guid.Empty;
            }
            return clientId;
        }
    }
}
