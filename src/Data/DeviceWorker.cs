using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using soldaNix.Classes;
using soldaNix.Dialog;
using soldaNix.Models;

namespace soldaNix.Data
{
    /// <summary>
    /// Runs SynchroniseDialog's transfers with the device off the UI thread. Collections are
    /// changed through the dispatcher, and every transfer ends by calling the completed callback,
    /// on which the dialog closes.
    /// </summary>
    public class DeviceWorker
    {
        /// <summary>Percentage and status text.</summary>
        public event Action<int, string> ProgressChanged;

        /// <summary>1 for an indeterminate bar, 0 for a percentage.</summary>
        public event Action<int> ProgressMode;

        private readonly Dispatcher dispatcher;
        private Action deviceCompleted;

        /// <summary>
        /// The pending device changes are reset by the callers once SynchroniseDialog closes.
        /// </summary>
        public DeviceWorker(Dispatcher dispatcher, DeviceChanges deviceChanges)
        {
            this.dispatcher = dispatcher;
        }

        public void SetDeviceCompletedCallback(Action callback)
        {
            deviceCompleted = callback;
        }

        /// <summary>
        /// Fails the transfer when no device is connected; SynchroniseDialog shows why.
        /// </summary>
        private static void CheckDeviceConnected()
        {
            if (!Device.GetInstance().isConnected)
                throw new InvalidOperationException(Localisation.GetResourceString("ErrorDeviceNotConnected"));
        }

        /// <summary>
        /// Sends the device recipe list to the device, then reads the device's list back into
        /// OCDeviceRecipes.
        /// </summary>
        public void Upload(CancellationToken token, int uploadType)
        {
            try
            {
                CheckDeviceConnected();
                var deviceFunctions = new DeviceFunctions();
                ProgressMode?.Invoke(0);
                ProgressChanged?.Invoke(0, Localisation.GetResourceString("Uploading"));
                var recipes = dispatcher.Invoke(() => Collections.OCDeviceRecipes.ToList());
                token.ThrowIfCancellationRequested();
                deviceFunctions.WriteRecipes(recipes);

                ProgressChanged?.Invoke(50, Localisation.GetResourceString("ReadingDeviceRecipes"));
                var deviceRecipes = deviceFunctions.ReadRecipes();
                dispatcher.Invoke(() => Collections.SetDeviceRecipes(deviceRecipes));
                ProgressChanged?.Invoke(100, Localisation.GetResourceString("TransferCompleted"));
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                deviceCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Reads the device's recipe list into OCDeviceRecipes and stores the samples ticked in
        /// OCSamplesTransition. True when the recipe list differed or samples were stored.
        /// </summary>
        public async Task<bool> DownloadAsync(CancellationToken token, int downloadType)
        {
            try
            {
                CheckDeviceConnected();
                var deviceFunctions = new DeviceFunctions();
                ProgressMode?.Invoke(1);
                ProgressChanged?.Invoke(0, Localisation.GetResourceString("ReadingDeviceRecipes"));
                var deviceRecipes = deviceFunctions.ReadRecipes();
                bool recipesDiffer = await dispatcher.InvokeAsync(() => Collections.SetDeviceRecipes(deviceRecipes));
                token.ThrowIfCancellationRequested();

                ProgressMode?.Invoke(0);
                ProgressChanged?.Invoke(50, Localisation.GetResourceString("StoringSamples"));
                int samplesStored = await dispatcher.InvokeAsync(Collections.StoreSelectedSamples);
                ProgressChanged?.Invoke(100, Localisation.GetResourceString("TransferCompleted"));
                return recipesDiffer || samplesStored > 0;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            finally
            {
                deviceCompleted?.Invoke();
            }
        }
    }
}
