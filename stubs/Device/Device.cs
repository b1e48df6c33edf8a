// Stand-in for the beldaLix sampler on USB, which cannot be had here. A connected sampler whose
// identity, settings, recipe list and stored samples come from device.json beside this file
// (copied next to the program). The Set... calls, ResetDevice and the recipe upload change that
// state and write it back; without the file, no sampler is connected.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using soldaNix.Models;

namespace soldaNix.Classes
{
    public class Device
    {
        private static readonly Device instance = new Device();
        private readonly string statePath = Path.Combine(AppContext.BaseDirectory, "device.json");

        internal DeviceState State { get; }

        private Device()
        {
            if (File.Exists(statePath))
                State = JsonConvert.DeserializeObject<DeviceState>(File.ReadAllText(statePath));
        }

        public static Device GetInstance()
        {
            return instance;
        }

        public bool isConnected => State != null;
        public string DeviceModelNo => State.ModelNo;
        public string DeviceSerialNo => State.SerialNo;
        public string DeviceFirmwareVer => State.FirmwareVer;
        public string DeviceBatteryLevelPercentString => State.BatteryLevel.ToString();
        public DateTime DeviceCalibrationDate => State.CalibrationDate;
        public bool DeviceRFIDModel => State.RFIDModel;

        internal void Save()
        {
            File.WriteAllText(statePath, JsonConvert.SerializeObject(State, Formatting.Indented));
        }
    }

    internal class DeviceState
    {
        public string ModelNo { get; set; }
        public string SerialNo { get; set; }
        public string FirmwareVer { get; set; }
        public int BatteryLevel { get; set; }
        public DateTime CalibrationDate { get; set; }
        public bool RFIDModel { get; set; }
        public short Language { get; set; }
        public short DateFormat { get; set; } = 1;
        public short PetriDishPopUp { get; set; }
        public short TourRFIDPopUp { get; set; }
        public List<DeviceRecipes> Recipes { get; set; } = new List<DeviceRecipes>();
        public List<SampleRecordsTransition> Samples { get; set; } = new List<SampleRecordsTransition>();
    }

    public class DeviceFunctions
    {
        private readonly Device device = Device.GetInstance();

        public void SetSystemPetriDishPopUp(short value)
        {
            device.State.PetriDishPopUp = value;
            device.Save();
        }

        public void SetSystemLanguage(short language)
        {
            device.State.Language = language;
            device.Save();
        }

        public void setSystemTourRFIDPopUp(short value)
        {
            device.State.TourRFIDPopUp = value;
            device.Save();
        }

        /// <summary>
        /// The device numbers its date formats from 1.
        /// </summary>
        public void SetSystemDateFormat(short dateFormat)
        {
            device.State.DateFormat = dateFormat;
            device.Save();
        }

        /// <summary>
        /// Clears the recipes, the samples and the settings. 0 is success, 1 no device.
        /// </summary>
        public int ResetDevice()
        {
            if (!device.isConnected)
                return 1;
            device.State.Recipes.Clear();
            device.State.Samples.Clear();
            device.State.Language = 0;
            device.State.DateFormat = 1;
            device.State.PetriDishPopUp = 0;
            device.State.TourRFIDPopUp = 0;
            device.Save();
            return 0;
        }

        public List<DeviceRecipes> ReadRecipes()
        {
            return new List<DeviceRecipes>(device.State.Recipes);
        }

        public void WriteRecipes(IEnumerable<DeviceRecipes> recipes)
        {
            device.State.Recipes = new List<DeviceRecipes>(recipes);
            device.Save();
        }

        /// <summary>
        /// Copies of the stored samples, so ticking them for download leaves the device's alone.
        /// </summary>
        public List<SampleRecordsTransition> ReadSamples()
        {
            return JsonConvert.DeserializeObject<List<SampleRecordsTransition>>(JsonConvert.SerializeObject(device.State.Samples));
        }
    }
}
