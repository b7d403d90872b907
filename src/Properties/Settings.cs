/*
 * Keeps the add-in's per-user options as typed properties over ApplicationSettingsBase's store,
 * which is keyed by name. Each getter reads this[name] and casts the boxed value to the declared
 * type, and each setter writes the value back. The attributes set the per-user scope and give a
 * default text, which the settings system converts to the property's type when nothing is stored.
 * Default is the one shared instance, and its constructor reads every property before any other
 * code can.
 */
using System.Configuration;

namespace PlaceBlockGroup.Properties
{
    /// <summary>
    /// The panels' user settings. Each one is stored per user; Program saves them all whenever one
    /// changes, and the XAML binds to them through Default.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Built once, on first use of the class. Synchronized marks this instance so that its
        /// indexer locks, and it returns the same object, which is why the cast back to Settings
        /// holds. Every get and set below therefore runs under that lock.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every value is read once at the start: Mono's settings provider saves a value that was
        /// never read as empty.
        /// </summary>
        private Settings()
        {
            // Properties holds one entry for each property below that carries UserScopedSetting,
            // so the loop covers all of them, including any added later.
            foreach (SettingsProperty property in Properties)
            {
                // The value is thrown away. A property that has nothing stored yields its
                // DefaultSettingValue here, for example 10 for userSpacing.
                object value = this[property.Name];
            }
        }

        /// <summary>
        /// Each key string must equal the property's name exactly, because the indexer looks the
        /// setting up by that name and throws SettingsPropertyNotFoundException for any other. The
        /// default text "500" is converted to the double 500 when nothing is stored, and the
        /// (double) cast then unboxes it, so the declared type and the cast must agree.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("500")]
        public double piddialogheight { get { return (double)this["piddialogheight"]; } set { this["piddialogheight"] = value; } }

        [UserScopedSetting, DefaultSettingValue("400")]
        public double piddialogwidth { get { return (double)this["piddialogwidth"]; } set { this["piddialogwidth"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double piddialogtop { get { return (double)this["piddialogtop"]; } set { this["piddialogtop"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double piddialogleft { get { return (double)this["piddialogleft"]; } set { this["piddialogleft"] = value; } }

        /// <summary>
        /// An assignment only changes the value held in memory; it reaches the user's stored
        /// settings when the settings are saved.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public double userAngle { get { return (double)this["userAngle"]; } set { this["userAngle"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double userBeginBuffer { get { return (double)this["userBeginBuffer"]; } set { this["userBeginBuffer"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double userEndBuffer { get { return (double)this["userEndBuffer"]; } set { this["userEndBuffer"] = value; } }

        /// <summary>
        /// userSpacing is the only number that starts at 10, so a new user gets a nonzero spacing.
        /// The other distances and offsets start at 0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("10")]
        public double userSpacing { get { return (double)this["userSpacing"]; } set { this["userSpacing"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double userCenterOffset { get { return (double)this["userCenterOffset"]; } set { this["userCenterOffset"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double userUpstreamOffset { get { return (double)this["userUpstreamOffset"]; } set { this["userUpstreamOffset"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double userDownstreamOffset { get { return (double)this["userDownstreamOffset"]; } set { this["userDownstreamOffset"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double userUpstreamSpacing { get { return (double)this["userUpstreamSpacing"]; } set { this["userUpstreamSpacing"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double userDownstreamSpacing { get { return (double)this["userDownstreamSpacing"]; } set { this["userDownstreamSpacing"] = value; } }

        /// <summary>
        /// A bool default is the text "False", which converts to false. The setter boxes the bool,
        /// and the getter's (bool) cast expects exactly that type back.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool userAssocAlignment { get { return (bool)this["userAssocAlignment"]; } set { this["userAssocAlignment"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool userReverseDirection { get { return (bool)this["userReverseDirection"]; } set { this["userReverseDirection"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool userEnableUpstreamCell { get { return (bool)this["userEnableUpstreamCell"]; } set { this["userEnableUpstreamCell"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool userEnableDownstreamCell { get { return (bool)this["userEnableDownstreamCell"]; } set { this["userEnableDownstreamCell"] = value; } }

        /// <summary>
        /// Choice-like options are plain strings. Nothing in this class limits them to a set of
        /// values, so any text assigned is stored and saved as is. The defaults "Absolute",
        /// "Increment" and "Center Cell" are only starting text.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Absolute")]
        public string userAngleType { get { return (string)this["userAngleType"]; } set { this["userAngleType"] = value; } }

        [UserScopedSetting, DefaultSettingValue("Increment")]
        public string userSpacingStyle { get { return (string)this["userSpacingStyle"]; } set { this["userSpacingStyle"] = value; } }

        [UserScopedSetting, DefaultSettingValue("Center Cell")]
        public string userJustificationCell { get { return (string)this["userJustificationCell"]; } set { this["userJustificationCell"] = value; } }

        /// <summary>
        /// Every setting from here on has an empty default, and the getter returns that default
        /// until a value is assigned.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string userJustificationEdge { get { return (string)this["userJustificationEdge"]; } set { this["userJustificationEdge"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userSelectedAlignment { get { return (string)this["userSelectedAlignment"]; } set { this["userSelectedAlignment"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userElementId { get { return (string)this["userElementId"]; } set { this["userElementId"] = value; } }

        /// <summary>
        /// Points are kept as text, not as a point type. Whoever reads or writes them must turn
        /// them into coordinates and back.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string userBeginPoint { get { return (string)this["userBeginPoint"]; } set { this["userBeginPoint"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userEndPoint { get { return (string)this["userEndPoint"]; } set { this["userEndPoint"] = value; } }

        /// <summary>
        /// File locations are stored as plain text, and nothing here checks that the path exists.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string userAECMergeDatabaseLocation { get { return (string)this["userAECMergeDatabaseLocation"]; } set { this["userAECMergeDatabaseLocation"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userPayItemDatabaseLocation { get { return (string)this["userPayItemDatabaseLocation"]; } set { this["userPayItemDatabaseLocation"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userPayItemNumberOld { get { return (string)this["userPayItemNumberOld"]; } set { this["userPayItemNumberOld"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userPayItemNumberNew { get { return (string)this["userPayItemNumberNew"]; } set { this["userPayItemNumberNew"] = value; } }

        /// <summary>
        /// Upstream and downstream each keep five independent strings: cell, display member,
        /// library, field and cell placement. Center keeps the same set without a placement.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string userUpstreamCell { get { return (string)this["userUpstreamCell"]; } set { this["userUpstreamCell"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userUpstreamDisplayMember { get { return (string)this["userUpstreamDisplayMember"]; } set { this["userUpstreamDisplayMember"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userUpstreamLibrary { get { return (string)this["userUpstreamLibrary"]; } set { this["userUpstreamLibrary"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userUpstreamField { get { return (string)this["userUpstreamField"]; } set { this["userUpstreamField"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userUpstreamCellPlacement { get { return (string)this["userUpstreamCellPlacement"]; } set { this["userUpstreamCellPlacement"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userCenterCell { get { return (string)this["userCenterCell"]; } set { this["userCenterCell"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userCenterDisplayMember { get { return (string)this["userCenterDisplayMember"]; } set { this["userCenterDisplayMember"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userCenterLibrary { get { return (string)this["userCenterLibrary"]; } set { this["userCenterLibrary"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userCenterField { get { return (string)this["userCenterField"]; } set { this["userCenterField"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userDownstreamCell { get { return (string)this["userDownstreamCell"]; } set { this["userDownstreamCell"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userDownstreamDisplayMember { get { return (string)this["userDownstreamDisplayMember"]; } set { this["userDownstreamDisplayMember"] = value; } }

        /// <summary>
        /// Both the key and the property name spell DownStream with a capital S. The two must stay
        /// identical, and the stored value is found under this exact name, so renaming the property
        /// loses any value saved before.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string userDownStreamLibrary { get { return (string)this["userDownStreamLibrary"]; } set { this["userDownStreamLibrary"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userDownstreamField { get { return (string)this["userDownstreamField"]; } set { this["userDownstreamField"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userDownstreamCellPlacement { get { return (string)this["userDownstreamCellPlacement"]; } set { this["userDownstreamCellPlacement"] = value; } }
    }
}
