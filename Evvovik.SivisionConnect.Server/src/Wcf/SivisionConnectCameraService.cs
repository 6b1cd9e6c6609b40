/*
 * Exposes camera operations to remote clients over WCF: listing devices, mounting and unmounting a
 * device for the calling client, querying mount state, activating and deactivating a device,
 * reading its operation state, and storing per-client configuration settings. Mount calls go
 * through PerformDeviceMountOperation, which looks up the device's manager and runs the action
 * under locks. Activation calls go through PerformDeviceOperation, which also requires the caller
 * to hold the mount. Each helper passes failures to a per-call handler that logs them and may
 * replace them with a MountFault before the exception propagates. The calling client is read from
 * the current client context on each call.
 */
using Evvovik.Camera.OpenInterface.Control;
using Evvovik.Diagnostics;
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Server.Camera;
using System;
using System.Linq;
using System.ServiceModel;

namespace Evvovik.SivisionConnect.Server.Wcf
{
   /// <summary>
   /// One service instance serves a client session, but Multiple concurrency lets its calls
   /// overlap, so device access is serialized by the locks in the two Perform helpers.
   /// </summary>
   [ServiceBehavior (
      Namespace = "http://camera-connect.example/camera", 
      InstanceContextMode = InstanceContextMode.PerSession,
      ConcurrencyMode = ConcurrencyMode.Multiple
    )]
   class SivisionConnectCameraService : SivisionConnectServiceBase<ISivisionConnectCameraService, ISivisionConnectCameraServiceCallback, SivisionConnectServerEnvironment>, ISivisionConnectCameraService
   {
      #region Implementation of ISivisionConnectCameraService

      /// <summary>
      /// Projects every camera in the environment to a DeviceKey of its Id and Model. ToArray runs
      /// inside the try, so errors raised while enumerating are logged and then rethrown unchanged.
      /// </summary>
      public DeviceKey[] GetDeviceCollection ()
      {
         Log.LogDebug() (() =>
                      "Getting device collection");
         try
         {
            return
               Environment.CameraEnvironment.Cameras.Values.Select ((device) =>
                            new DeviceKey (device.Id,
                                           device.Model)).ToArray ();
         }
         catch (Exception ex)
         {
            Log.LogError ()(() =>
                   "Error getting device collection. Reason: " + ex);
            throw;
         }
      }

      /// <summary>
      /// Registers the caller with the device's manager and returns the resulting state.
      /// GetMountState recomputes that state, so a caller queued behind another active client gets
      /// Awaiter rather than Mounted.
      /// </summary>
      public MountState MountDevice (Guid deviceId)
      {
         Log.LogDebug ()(() =>
            "Mounting device " + deviceId);

         var client =
            ClientContext.Current.ClientKey;

         MountState mountState =
            MountState.NotMounted;

         PerformDeviceMountOperation (deviceId, (cameraManager) =>
         {
            cameraManager.Mount (client);

            // GetMountState re-enters PerformDeviceMountOperation on this thread; C# locks are
            // reentrant, so the locks already held here do not block it.
            mountState =
               GetMountState (deviceId);

            Log.LogInformation ()(() =>
                  "Device " + deviceId + " mount state is: " + mountState);
         },
             (ex) =>
             {
                var message =
                   "Error mounting device " + deviceId + ". ";

                Log.LogError ()(() =>
                       message + "Reason: " + ex);

                // An ArgumentException from Mount is reported as AlreadyMounted and other
                // non-fault exceptions become Unknown. Existing FaultExceptions, such as
                // UnknownDevice, are left for the helper to rethrow as they are.
                if (ex is ArgumentException)
                    throw new FaultException<MountFault> (
                        new MountFault (MountFaultCode.AlreadyMounted),
                        message + "Client " + CameraEnvironmentHelper.Mask( client) + " has already declared it's interest in control over the device.");
                else if (ex is FaultException == false)
                    throw new FaultException<MountFault> (new MountFault (MountFaultCode.Unknown), message + ". Reason: " + ex.Message);
             });

         return
            mountState;
      }

      /// <summary>
      /// Compares the caller's Id with the manager's active client and then with its client list.
      /// With A active and B waiting, A gets Mounted, B gets Awaiter and any other client gets
      /// NotMounted.
      /// </summary>
      public MountState GetMountState (Guid deviceId)
      {
         Log.LogDebug ()(() =>
                      "Getting mount state for device " + deviceId);

         var client =
            ClientContext.Current.ClientKey;

         MountState mountState =
            MountState.NotMounted;

         PerformDeviceMountOperation (deviceId, (cameraManager) =>
         {
            if (cameraManager.ActiveClientKey != null &&
                cameraManager.ActiveClientKey.Id == client.Id)
               mountState = MountState.Mounted;
            else
            {
               var clientItem =
                  cameraManager.Clients.Where (item => item.Id == client.Id).FirstOrDefault ();

               mountState = clientItem != null ? MountState.Awaiter : MountState.NotMounted;
            }

            Log.LogInformation ()(() =>
                  "Device " + deviceId + " mount state is: " + mountState);
         },
             (ex) =>
             {
                 var message =
                    "Error obtaining mount state for device " + deviceId + ". ";

                 // Only logs. The helper rethrows the original exception, so callers, including
                 // PerformDeviceOperation, see failures unchanged.
                 Log.LogError ()(() =>
                        message + "Reason: " + ex);
             });

         return
            mountState;
      }
      /// <summary>
      /// Mirrors MountDevice: it removes the caller from the device's manager and returns the
      /// recomputed state.
      /// </summary>
      public MountState UnmountDevice (Guid deviceId)
      {
         Log.LogDebug ()(() =>
                      "Unmounting device " + deviceId);

         var client =
            ClientContext.Current.ClientKey;

         MountState mountState =
            MountState.NotMounted;

         PerformDeviceMountOperation (deviceId, (cameraManager) =>
             {
                cameraManager.Unmount (client);

                mountState =
                   GetMountState (deviceId);

                Log.LogInformation ()(() =>
                      "Device " + deviceId + " unmounted. Mount state is " + mountState);
             },
             (ex) =>
             {
                var message =
                   "Error unmounting device " + deviceId + ". ";

                Log.LogError ()(() =>
                       message + "Reason: " + ex);

                // An ArgumentException from Unmount maps to AlreadyUnmounted; other exceptions are
                // handled as in MountDevice.
                if (ex is ArgumentException)
                    throw new FaultException<MountFault> (
                        new MountFault (MountFaultCode.AlreadyUnmounted),
                        message + "Client " + CameraEnvironmentHelper.Mask(client) + " didn't declare it's interest in control over the device before.");
                else if (ex is FaultException == false)
                    throw new FaultException<MountFault> (new MountFault (MountFaultCode.Unknown), message + "Reason: " + ex.Message);
             });

         return
            mountState;
      }

      /// <summary>
      /// Runs only for the client holding the mount, as checked in PerformDeviceOperation. It then
      /// reports the new state through GetDeviceOperationState, which repeats the lookup and mount
      /// check.
      /// </summary>
      public OperationState ActivateDevice(Guid deviceId)
      {
          // The action overwrites this default on success; on failure the exception propagates, so
          // the default is not returned then.
          OperationState operationState = new OperationState();

          Log.LogDebug()(() =>
                       "Activating device " + deviceId);

          PerformDeviceOperation(deviceId, (camera) =>
          {
              camera.ActivateCamera();

              operationState = GetDeviceOperationState(deviceId);

              Log.LogInformation()(() =>
                    "Device " + deviceId + " activated. Operation state is " + operationState);
          }
              , (ex) =>
              {
                  // Failures are only logged here. Unknown and unmounted devices are turned into
                  // faults inside PerformDeviceOperation.
                  Log.LogError()(() =>
                        "Error activating device " + deviceId + ". Reason: " + ex);
              }
         );
         return operationState;
      }

      public OperationState DeactivateDevice(Guid deviceId)
      {
          OperationState operationState = new OperationState();

          Log.LogDebug()(() =>
                       "Deactivating device " + deviceId);

          PerformDeviceOperation(deviceId, (camera) =>
          {
              camera.DeactivateCamera();

              operationState = GetDeviceOperationState(deviceId);

              Log.LogInformation()(() =>
                    "Device " + deviceId + " deactivated. Operation state is " + operationState);
          }
              , (ex) =>
              {
                  Log.LogError()(() =>
                        "Error deactivating device " + deviceId + ". Reason: " + ex);
              }
          );
          return operationState;
      }

      /// <summary>
      /// Builds the state from the manager's picked-up flag and the controller's activation flag.
      /// Like the other device operations, it requires the caller to hold the mount.
      /// </summary>
      public OperationState GetDeviceOperationState(Guid deviceId)
      {
          OperationState operationState = new OperationState();

          Log.LogDebug()(() =>
                       "Getting operation state for device " + deviceId);

          PerformDeviceOperation(deviceId, (camera) =>
          {
              // Assumes the controller implements IFendenexControlDevice; otherwise the cast yields
              // null and the property access throws.
              operationState =
                 new OperationState(camera.IsPickedUp, (camera.CameraController as IFendenexControlDevice).IsActivated);

              Log.LogInformation()(() =>
                    "Device " + deviceId + " operation state is " + operationState);
          }
              , (ex) =>
              {
                  Log.LogError()(() =>
                        "Error getting device operation state for device " + deviceId + ". Reason: " + ex);
              }
          );
          return operationState;
      }

      #endregion

      /// <summary>
      /// Takes the manager collection lock for the whole call and then the individual manager's
      /// lock, in that order. Because the outer lock is shared, operations on different devices
      /// also run one at a time.
      /// </summary>
      void PerformDeviceMountOperation (Guid deviceId,
                                              Action<CameraManager> action,
                                              Action<Exception> exceptionAction)
      {
         lock (Environment.CameraEnvironment.CameraManagers)
         {
            try
            {
               // An unknown id becomes an UnknownDevice fault, which passes through the handler
               // and is rethrown.
               if (!Environment.CameraEnvironment.CameraManagers.ContainsKey(deviceId))
                  throw new FaultException<MountFault> (
                            new MountFault (MountFaultCode.UnknownDevice),
                            "The device " + deviceId + " is unknown to the server.");

               var cameraManager =
                  Environment.CameraEnvironment.CameraManagers[deviceId];

               lock (cameraManager)
                  action (cameraManager);
            }
            catch (Exception ex)
            {
               // If the handler throws its own exception, that exception replaces the original and
               // the rethrow below is not reached.
               exceptionAction (ex);
               throw;
            }
         }
      }

      /// <summary>
      /// Uses the same locking and lookup as PerformDeviceMountOperation, plus a check that the
      /// calling client is the device's active client.
      /// </summary>
      void PerformDeviceOperation(Guid deviceId,
                                              Action<CameraManager> action,
                                              Action<Exception> exceptionAction)
      {
          lock (Environment.CameraEnvironment.CameraManagers)
          {
              try
              {
                  if (!Environment.CameraEnvironment.CameraManagers.ContainsKey(deviceId))
                      throw new FaultException<MountFault>(
                                new MountFault(MountFaultCode.UnknownDevice),
                                "The device " + deviceId + " is unknown to the server.");


                  // GetMountState takes the same locks again on this thread, which reentrant locks
                  // allow. Any client other than the active one, including a waiting Awaiter, is
                  // rejected with NotMounted.
                  var mountState =
                     this.GetMountState(deviceId);

                  if (mountState != MountState.Mounted)
                      throw new FaultException<MountFault>(
                                new MountFault(MountFaultCode.NotMounted),
                                "The device " + deviceId + " is not mounted.");
                  var cameraManager =
                     Environment.CameraEnvironment.CameraManagers[deviceId];

                  lock (cameraManager)
                      action(cameraManager);
              }
              catch (Exception ex)
              {
                  exceptionAction(ex);
                  throw;
              }
          }
      }

      /// <summary>
      /// Stores the settings in the caller's registry item under the ClientConfigurationSettings
      /// type key, replacing any earlier value for that client.
      /// </summary>
      public void SetClientConfigurationSettings (ClientConfigurationSettings settings)
      {
         var clientKey =
            ClientContext.Current.ClientKey;

         Log.LogDebug ()(() =>
                              "Setting client configuration settings. Client: " + CameraEnvironmentHelper.Mask (clientKey) +
                              ". Settings: " + settings);

         try
         {
            var item =
                 ClientRegistry.ItemByClient (clientKey);

            // The item is locked because other calls for the same client may read or write its
            // CustomData at the same time.
            lock (item)
               item.CustomData[typeof (ClientConfigurationSettings)] = settings;

            Log.LogDebug ()(() =>
                                 "Client configuration settings set. Client: " + CameraEnvironmentHelper.Mask (clientKey) +
                                 ". Settings: " + settings);
         }
         catch (Exception ex)
         {
            // Logs with the masked client key and rethrows the original exception.
            Log.LogError ()(() =>
                                 "Error setting client configuration settings. Client: " + CameraEnvironmentHelper.Mask (clientKey) +
                                 ". Settings: " + settings + ". Reason: " + ex);

            throw;
         }
      }
   }
}
