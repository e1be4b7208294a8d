/*
 * Keeps thermostat schedule profiles as files in one directory per user, plant and gateway. Slot 0
 * holds the default system profile and slots 1 to 10 hold user profiles. Setting UserDirectoryPath
 * rebuilds the thermostat configuration; the path can be set directly, through
 * SetUserDirectoryPath or by the plant, gateway and user-name change events. Most queries scan the
 * ten user slots, build a TimelineItemsDataProvider for each existing file and count only profiles
 * it reports as valid. The edit and selected ids each keep a loaded provider built from the path
 * current when the id is assigned, so the path must be set first.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.XmlStoreData;
using Galsarel.App.Common;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Managers
{
    public class ProfileManager
    {
        /// <summary>
        /// Sentinel for no profile: the id setters drop their provider when given it, and
        /// GetFirstAvailableProfileIndex returns it when all ten slots are taken.
        /// </summary>
        public const int InvalidIndex = -1;

        /// <summary>
        /// Built by the id setters below; null while the matching id is InvalidIndex.
        /// </summary>
        private TimelineItemsDataProvider editProfileProvider;
        private TimelineItemsDataProvider selectedUserProfileProvider;
        private ThermostatConfigurationProvider thermostatConfiguration;

        private int editProfileId = -1;
        private int selectedUserProfileId = -1;

        /// <summary>
        /// Relative directory of the current user, plant and gateway as built by ProfilesPath;
        /// every slot file path is combined onto it.
        /// </summary>
        string userDirectoryPath = "";

        /// <summary>
        /// Occurs when the user deleted a profile
        /// </summary>
        public event EventHandler OnDeletedItem;

        public int EditProfileId
        {
            get
            {
                return editProfileId;
            }
            set
            {
                editProfileId = value;
                if (editProfileId != InvalidIndex)
                {
                    // The provider is loaded with the heating flag false from the path current at
                    // this moment, and is not rebuilt if UserDirectoryPath changes later.
                    editProfileProvider = new TimelineItemsDataProvider(UserDirectoryPath, editProfileId);
                    editProfileProvider.LoadDataFromFiles(false);
                }
                else
                    editProfileProvider = null;
            }
        }

        public int SelectedUserProfileId
        {
            get
            {
                return selectedUserProfileId;
            }
            set
            {
                selectedUserProfileId = value;
                if (selectedUserProfileId != InvalidIndex)
                {
                    // Same rule as EditProfileId: a new provider loaded with heating false, or
                    // cleared for InvalidIndex.
                    selectedUserProfileProvider = new TimelineItemsDataProvider(UserDirectoryPath, selectedUserProfileId);
                    selectedUserProfileProvider.LoadDataFromFiles(false);
                }
                else
                    selectedUserProfileProvider = null;
            }
        }

        public string UserDirectoryPath
        {
            get
            {
                return userDirectoryPath;
            }
            set
            {
                userDirectoryPath = value;
                // Only the thermostat configuration follows the new path; the edit and selected
                // providers keep the directory they were loaded from.
                LoadConfiguration();


            }
        }

        public TimelineItemsDataProvider EditProfileProvider
        {
            get
            {
                return editProfileProvider;
            }
        }

        public TimelineItemsDataProvider SelectedUserProfileProvider
        {
            get
            {
                return selectedUserProfileProvider;
            }
        }

        public ThermostatConfigurationProvider ThermostatConfiguration
        {
            get
            {
                return thermostatConfiguration;
            }
        }

        /// <summary>
        /// Captured once at construction; Handle_UserPlantChanged reads plant and gateway ids from
        /// it but the user name from cAppDataLogin.
        /// </summary>
        internal cAppData appData = cAppData.Instance;


        public ProfileManager()
        {
			// All three change events route to one handler. The subscriptions keep this manager
			// reachable from cAppData.Instance for as long as the singleton lives.
			cAppData.Instance.PlantIDChanged -= Handle_UserPlantChanged;
			cAppData.Instance.PlantIDChanged += Handle_UserPlantChanged;

            cAppData.Instance.GatewayIDChanged -= Handle_UserPlantChanged;
            cAppData.Instance.GatewayIDChanged += Handle_UserPlantChanged;

            cAppData.Instance.UserNameChanged -= Handle_UserPlantChanged;
            cAppData.Instance.UserNameChanged += Handle_UserPlantChanged;
        }



        public bool ProfileExists(int index)
        {
            // Negative indexes throw; index 0 is allowed and checks the default system profile
            // file.
            if (index < 0)
                throw new ArgumentOutOfRangeException("Profile index is not valid!");

            string filePath = Path.Combine(UserDirectoryPath, GetProfileFileName(index));
            // Only checks that the file exists, not that it loads as a valid profile.
            return DependencyService.Get<ISaveAndLoad>().FileExists(filePath);
        }

        public bool DeleteProfile(int index)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException("Profile index is not valid!");

            string filePath = Path.Combine(UserDirectoryPath, GetProfileFileName(index));
            bool ret = DependencyService.Get<ISaveAndLoad>().DeleteFile(filePath);
            // Listeners hear of the deletion only when the platform delete reported success.
            if (ret == true && OnDeletedItem != null)
                OnDeletedItem(this, new EventArgs());
            return ret;
        }

        public int GetFirstAvailableProfileIndex()
        {
            ISaveAndLoad SaveAndLoad = DependencyService.Get<ISaveAndLoad>();
            // Returns the first slot from 1 to 10 whose file is missing or loads as invalid, so
            // broken files are reused. Example: slots 1 and 2 valid, slot 3 present but invalid,
            // slot 4 missing gives 3; all ten valid gives -1.
            for (int i = 1; i <= 10; i++)
            {
                string filePath = Path.Combine(UserDirectoryPath, GetProfileFileName(i));
                if (SaveAndLoad.FileExists(filePath))
                {
                    TimelineItemsDataProvider provider = new TimelineItemsDataProvider(UserDirectoryPath, i);
                    provider.LoadDataFromFiles(false);
                    if (!provider.IsValid)
                        return i;
                }
                else
                    return i;
            }
            return -1;
        }

        public TimelineItemsDataProvider GetDataProvider(int index, bool isHeating)
        {
            TimelineItemsDataProvider provider = new TimelineItemsDataProvider(UserDirectoryPath, index);
            provider.LoadDataFromFiles(isHeating);
            return provider;
        }

        public bool CanAddProfile()
        {
            return GetFirstAvailableProfileIndex() != InvalidIndex;
        }
        public int GetExistingProfilesCount()
        {
            int ret = 0;
            ISaveAndLoad SaveAndLoad = DependencyService.Get<ISaveAndLoad>();
            // Counts only files that load as valid; an invalid file adds nothing here but
            // GetFirstAvailableProfileIndex still reports its slot free.
            for (int i = 1; i <= 10; i++)
            {
                string filePath = Path.Combine(UserDirectoryPath, GetProfileFileName(i));
                if (SaveAndLoad.FileExists(filePath))
                {
                    TimelineItemsDataProvider provider = new TimelineItemsDataProvider(UserDirectoryPath, i);
                    provider.LoadDataFromFiles(false);
                    if (provider.IsValid)
                        ret++;
                }
            }
            return ret;
        }

        public void SetUserDirectoryPath(string User, int PlantID, int GatewayId)
        {
            UserDirectoryPath = ProfilesPath(User, PlantID, GatewayId);
        }

        public int GetLastCreatedProfileId()
        {
            // Maps each creation time to its slot and returns the slot with the latest CreatedOn.
            // When two profiles share a timestamp the lower slot is kept, because ContainsKey
            // skips the later ones.
            Dictionary<DateTime, int> dict = new Dictionary<DateTime, int>();
            Collection<DateTime> dateCollection = new Collection<DateTime>();
            ISaveAndLoad SaveAndLoad = DependencyService.Get<ISaveAndLoad>();
            for (int i = 1; i <= 10; i++)
            {
                string filePath = Path.Combine(UserDirectoryPath, GetProfileFileName(i));
                if (SaveAndLoad.FileExists(filePath))
                {
                    TimelineItemsDataProvider provider = new TimelineItemsDataProvider(UserDirectoryPath, i);
                    provider.LoadDataFromFiles(false);
                    if (provider.IsValid)
                    {
                        if (!dict.ContainsKey(provider.CreatedOn))
                        {
                            dict.Add(provider.CreatedOn, provider.ProfileId);
                            dateCollection.Add(provider.CreatedOn);
                        }
                    }
                }
            }
            // With no valid profile, Max on the empty collection throws InvalidOperationException,
            // so callers need at least one saved profile.
            return dict[dateCollection.Max()];
        }

        public ObservableCollection<ProfileProgramTimeline> ProfileProgramsForDay(WeekDays day, bool heating = false)
        {
            List<ProfileProgramTimeline> ret = new List<ProfileProgramTimeline>();
            for (int i = 1; i <= 10; i++)
            {
                // Each existing file is loaded with the requested heating flag, and only valid
                // profiles produce an entry.
                if (ProfileExists(i))
                {
                    TimelineItemsDataProvider provider = new TimelineItemsDataProvider(UserDirectoryPath, i);
                    provider.LoadDataFromFiles(heating);
                    if (provider.IsValid)
                    {
                        ObservableCollection<TimelineItem> items = provider.ItemsForDay(day);
                        ProfileProgramTimeline profileProgram = new ProfileProgramTimeline
                        {
                            IsDaily = provider.IsDailyProgram,
                            Items = items,
                            ProfileIndex = i,
                            Title = provider.ProgramName,
                            IsSelected = SelectedUserProfileId == i,
                            CreationDate = provider.CreatedOn
                        };
                        ret.Add(profileProgram);
                    }
                }
            }
            // Sorted oldest first by creation date; OrderBy is stable, so equal dates keep slot
            // order.
            return new ObservableCollection<ProfileProgramTimeline>(ret.OrderBy(p => p.CreationDate));
        }

        internal int DuplicatePrograms(ProfileProgramTimeline profile, bool heatingMode, string name)
        {
            // Copies the source profile's items into the first free slot under the new name and
            // daily flag, then reopens the copy to stamp it with the heating or cooling program
            // type. Returns InvalidIndex without writing anything when all slots are taken.
            int profileId = GetFirstAvailableProfileIndex();
            ProfileXmlConverterV2 converter = new ProfileXmlConverterV2();
            if (profileId != InvalidIndex)
            {
                var provider = GetDataProvider(profile.ProfileIndex, heatingMode);
                converter.ConvertProjectToXml(UserDirectoryPath, profileId, provider.Items.ToList(),
                                              name, profile.IsDaily);
                var newProvider = GetDataProvider(profileId, heatingMode);
                newProvider.UpdateTemperatureProgramType(heatingMode);
            }
            return profileId;
        }

        public bool CreateDefaultSystemProfile()
        {
            bool ret = true;
            try
            {
                if (!DefaultSystemProfileExists())
                {
                    // Going through the EditProfileId setter creates and loads editProfileProvider
                    // for slot 0, which the next two lines need; EditProfileId stays 0 afterwards.
                    EditProfileId = 0;
                    editProfileProvider.CreateDefaultDailyPrograms(TemperaturePresetType.Day, true);
                    editProfileProvider.SaveAs(AppResources.DEFAULT_NAME_PROGRAM, true);
                }
                else
                {
                    ret = false;
                }
            }
            catch (Exception)
            {
                // Any failure while creating or saving is reported as false, the same result as
                // when the default already exists.
                ret = false;
            }

            return ret;
        }


        public ProfileProgramTimeline GetDefaultSystemProfile(bool heating = true)
        {
            TimelineItemsDataProvider defaultProfileProvider = new TimelineItemsDataProvider(UserDirectoryPath, 0);
            defaultProfileProvider.LoadDataFromFiles(heating);

            // The default is treated as a daily program, so Monday's items stand for every day;
            // with no items the method returns null.
            var items = defaultProfileProvider.ItemsForDay(WeekDays.Monday);
            ProfileProgramTimeline profileProgram = null;

            if (items.Count > 0)
            {
                profileProgram = new ProfileProgramTimeline
                {
                    IsDaily = true,
                    Items = items,
                    ProfileIndex = 0,
                    Title = defaultProfileProvider.ProgramName,
                    IsSelected = true,
                    IsEditEnabled = false,
                    IsDeleteEnabled = false
                };
            }

            return profileProgram;
        }

        public bool DefaultSystemProfileExists()
        {
            ISaveAndLoad SaveAndLoad = DependencyService.Get<ISaveAndLoad>();
            // Existence of the slot-0 file alone decides this; its contents are not loaded.
            string filePath = Path.Combine(UserDirectoryPath, GetProfileFileName(0));
            return SaveAndLoad.FileExists(filePath);
        }

        void LoadConfiguration()
        {
            thermostatConfiguration = new ThermostatConfigurationProvider(UserDirectoryPath);
        }

        void Handle_UserPlantChanged(object sender, EventArgs e)
        {
            // Skips the update while the user name is empty or either id is still -1, leaving the
            // previous directory in place.
            if (appData != null && !string.IsNullOrEmpty(cAppDataLogin.Instance.User) && appData.PlantID != -1 && appData.GatewayID != -1)
                UserDirectoryPath = ProfilesPath(cAppDataLogin.Instance.User, appData.PlantID, appData.GatewayID);
        }

        internal TimelineItemsDataProvider LoadProfiles(string user, int plantID, int gatewayID, int programId, bool heating)
        {
            // Reads from the given user, plant and gateway directory without touching
            // UserDirectoryPath or the configuration.
            var provider = new TimelineItemsDataProvider(ProfilesPath(user, plantID, gatewayID), programId);
            provider.LoadDataFromFiles(heating);
            return provider;
        }

        public static string ProfilesPath(string userName, int plantID, int gatewayID)
        {
            // Builds a relative path: user user1, plant 3 and gateway 7 give user1/plant_3/gw_7
            // with the platform separator.
            return Path.Combine(userName,
                                "plant_" + plantID.ToString(),
                                "gw_" + gatewayID.ToString()
                               );
        }

        string GetProfileFileName(int index)
        {
            return ProfileXmlConverterV2.GetFileNameForProfile(index);
        }

        public bool DeleteProfiles(string user, int plantID, int gatewayID)
        {
            try
            {
                ISaveAndLoad SaveAndLoad = DependencyService.Get<ISaveAndLoad>();
                string userDir = ProfilesPath(user, plantID, gatewayID);
                // Removes slots 1 to 10 only, so the slot-0 default stays, and OnDeletedItem is
                // not raised. An exception midway returns false after the earlier files are
                // already gone.
                for (int i = 1; i <= 10; i++)
                {
                    string filePath = Path.Combine(userDir, GetProfileFileName(i));
                    if (SaveAndLoad.FileExists(filePath))
                    {
                        SaveAndLoad.DeleteFile(filePath);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
