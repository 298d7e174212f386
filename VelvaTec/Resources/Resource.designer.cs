//------------------------------------------------------------------------------
// Resource ids of the app, as a Xamarin.Android build generates this file from Resources/. No
// such build runs here, so it is kept by hand: one constant for each id, layout and string that
// the code or the layouts name.
//------------------------------------------------------------------------------

namespace VelvaTec.Droid
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int agentEmail = 0x7f0a0001;
            public const int agentName = 0x7f0a0002;
            public const int agentPhone = 0x7f0a0003;
            public const int brokerAddress = 0x7f0a0004;
            public const int brokerEmail = 0x7f0a0005;
            public const int brokerName = 0x7f0a0006;
            public const int brokerPhone = 0x7f0a0007;
            public const int btnAddContact = 0x7f0a0008;
            public const int btnForgotPassword = 0x7f0a0009;
            public const int btnLogin = 0x7f0a000a;
            public const int btnSaveProfile = 0x7f0a000b;
            public const int contactList = 0x7f0a000c;
            public const int contactName = 0x7f0a000d;
            public const int contactPhone = 0x7f0a000e;
            public const int drawer_layout = 0x7f0a000f;
            public const int fab = 0x7f0a0010;
            public const int fragment_container = 0x7f0a0011;
            public const int helpText = 0x7f0a0012;
            public const int home_clientEmail = 0x7f0a0013;
            public const int home_clientName = 0x7f0a0014;
            public const int nav_agent_profile = 0x7f0a0015;
            public const int nav_check_in_agent = 0x7f0a0016;
            public const int nav_check_out_agent = 0x7f0a0017;
            public const int nav_client_cases = 0x7f0a0018;
            public const int nav_client_checkIn = 0x7f0a0019;
            public const int nav_client_checkOut = 0x7f0a001a;
            public const int nav_client_contacts = 0x7f0a001b;
            public const int nav_client_help = 0x7f0a001c;
            public const int nav_client_logout = 0x7f0a001d;
            public const int nav_client_profile = 0x7f0a001e;
            public const int nav_contact = 0x7f0a001f;
            public const int nav_help = 0x7f0a0020;
            public const int nav_home = 0x7f0a0021;
            public const int nav_logout = 0x7f0a0022;
            public const int nav_view = 0x7f0a0023;
            public const int profileEmail = 0x7f0a0024;
            public const int profileFirstName = 0x7f0a0025;
            public const int profileLastName = 0x7f0a0026;
            public const int tilPassword = 0x7f0a0027;
            public const int tilUsername = 0x7f0a0028;
            public const int toolbar = 0x7f0a0029;
            public const int userEmailDisplay = 0x7f0a002a;
            public const int userNameDisplay = 0x7f0a002b;
        }

        public partial class Layout
        {
            public const int activity_home_agent = 0x7f0c0001;
            public const int activity_home_client = 0x7f0c0002;
            public const int activity_login = 0x7f0c0003;
            public const int activity_splash = 0x7f0c0004;
            public const int fragment_agent = 0x7f0c0005;
            public const int fragment_broker = 0x7f0c0006;
            public const int fragment_contacts = 0x7f0c0007;
            public const int fragment_help = 0x7f0c0008;
            public const int fragment_profile = 0x7f0c0009;
            public const int nav_header_agent = 0x7f0c000a;
            public const int nav_header_client = 0x7f0c000b;
        }

        public partial class String
        {
            public const int drawer_close = 0x7f100001;
            public const int drawer_open = 0x7f100002;
            public const int Google_API_Key = 0x7f100003;
            public const int help_text = 0x7f100004;
            public const int package_name = 0x7f100005;
        }
    }
}
