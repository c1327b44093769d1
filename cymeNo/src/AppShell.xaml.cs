/*
 * Keeps a table from route names to page types and registers each entry with MAUI Shell routing,
 * so pages can be opened by route name. The constructor builds the XAML-defined shell first and
 * then fills and registers the table. The table stays publicly readable afterwards, so other code
 * can look up which page type a route name maps to.
 */
namespace cymeNo
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Initialized at the declaration so it is never null. Only this class can replace it, but
        /// callers can still read its entries.
        /// </summary>
        public Dictionary<string, Type> Routes { get; private set; } = new Dictionary<string, Type>();

        public AppShell()
        {
            InitializeComponent();
            RegisterRoutes(); // 调用方法来注册路由
        }

        /// <summary>
        /// To add a page, add one more line here. Dictionary.Add throws ArgumentException on a
        /// duplicate key, so each route name must appear only once.
        /// </summary>
        private void RegisterRoutes()
        {
            Routes.Add("scorePage", typeof(Views.ScorePage));
            Routes.Add("registerPage", typeof(Views.RegisterPage));
            Routes.Add("findPswPage", typeof(Views.FindPswPage));
            Routes.Add("loginPage", typeof(Views.LoginPage));
            Routes.Add("modifyUserPage", typeof(Views.ModifyUserPage));
            Routes.Add("modifyPSWPage", typeof(Views.ModifyPSWPage));
            Routes.Add("settingPage", typeof(Views.SettingPage));
            Routes.Add("userManualPage", typeof(Views.UserManualPage));
            Routes.Add("myPage", typeof(Views.MyPage));
            Routes.Add("joinClassPage", typeof(Views.JoinClassPage));
            Routes.Add("classMissionsPage", typeof(Views.ClassMissionsPage));
            Routes.Add("classUsersPage", typeof(Views.ClassUsersPage));
            Routes.Add("userClassesPage", typeof(Views.UserClassesPage));
            Routes.Add("userAgreementPage", typeof(Views.UserAgreementPage));
            Routes.Add("toolsPage", typeof(Views.ToolsPage));
            Routes.Add("createClassPage", typeof(Views.CreateClassPage));
            Routes.Add("createMissionPage", typeof(Views.CreateMissionPage));
            Routes.Add("scoresPage", typeof(Views.ScoresPage));
            Routes.Add("userRecordsPage", typeof(Views.UserRecordsPage));
            Routes.Add("classRecordsPage", typeof(Views.ClassRecordsPage));
            Routes.Add("tunerPage", typeof(Views.TunerPage));
            Routes.Add("userVideoPage", typeof(Views.UserVideoPage));
            Routes.Add("userVideoReviewPage", typeof(Views.UserVideoReviewPage));
            Routes.Add("selectUserVideoPage", typeof(Views.SelectUserVideoPage));
            Routes.Add("versionPage", typeof(Views.VersionPage));
            Routes.Add("buyVipCardPage", typeof(Views.BuyVipCardPage));
            Routes.Add("usersVideosPage", typeof(Views.UsersVideosPage));
            Routes.Add("reviewJoinClassPage", typeof(Views.ReviewJoinClassPage));
            Routes.Add("teacherMissionsPage", typeof(Views.TeacherMissionsPage));
            Routes.Add("bookScoresPage", typeof(Views.BookScoresPage));
            Routes.Add("classTeacherVideosPage", typeof(Views.ClassTeacherVideosPage));
            Routes.Add("selectTeacherVideoPage", typeof(Views.SelectTeacherVideoPage));
            Routes.Add("teacherPickVideoPage", typeof(Views.TeacherPickVideoPage));

            // 遍历注册路由
            foreach (var route in Routes)
            {
                // Registering by type lets Shell create a fresh page from the type when it
                // navigates; for example, GoToAsync("scorePage") builds a new Views.ScorePage.
                Routing.RegisterRoute(route.Key, route.Value);
            }
        }
    }
}
