/*
 * Event handlers for the main page. Login switches the page to the teacher or the student panel
 * and has MainViewModel load that role's data, while Logout returns to the student panel. Other
 * handlers open missions, review requests to join a class, pass shared view models to other pages
 * through Shell navigation parameters, close missions, show and hide an enlarged image preview,
 * and switch the chart type. Join reviews and mission closing change the local lists only when the
 * server call returns a result.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using cymeNo.Models;
using cymeNo.Services;
using System.Threading.Channels;
using cymeNo.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using AlohaKit.Controls;

namespace cymeNo.Views
{
    public partial class MainPage : ContentPage
    {

        /// <summary>
        /// Does nothing unless user, its localUser and isLogin are all set; the ad grid is hidden
        /// in both branches.
        /// </summary>
        private void Login()
        {

            if (user != null)
            {
                if (user.localUser != null)
                {
                    if (user.isLogin)
                    {
                        gridAD.IsVisible = false;

                        if (user.localUser.IsTeacher)
                        {
                            gridTeacher.IsVisible = true;
                            gridUser.IsVisible = false;
                            gridAD.IsVisible = false;
                            // Teachers load pending join requests and their own missions.
                            mainViewModel.GetTeacherJoinClass();
                            mainViewModel.GetTeacherMissions();

                        }
                        else

                        {
                            gridUser.IsVisible = true;
                            gridTeacher.IsVisible = false;
                            gridAD.IsVisible = false;
                            // Students load their missions and their records for "week", and then
                            // PressWeek is called.
                            mainViewModel.GetUserMissions();
                            mainViewModel.GetUserRecords("week");
                            PressWeek();
                        }
                    }

                }
            }
        }

        private void Logout()
        {
            mainViewModel.LogOut();
            // After logout the student panel is shown, not the ad panel.
            gridTeacher.IsVisible = false;
            gridUser.IsVisible = true;
            gridAD.IsVisible = false;
        }

        private async void listViewUserMissions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Mission item = (Mission)e.Item;
            // The selection is cleared on every tap; the tapped mission is taken from the event
            // args instead.
            listViewUserMissions.SelectedItem = null;
            if (item == null) {
                return;
            }


            var parameters = new Dictionary<string, object>
                {

                    { "MissionItem", item },

                };

            // The indicator stays up through the video lookup and the navigation, and is hidden
            // once GoToAsync completes.
            actInd.IsVisible = true;
            actInd.IsRunning = true;

            // 任务的示范视频随任务带到琴谱页
            UserVideo video = await new UserVideoService().GetMissionTeacherVideo(item);
            // Without a teacher video the score page receives only MissionItem.
            if (video != null)
                parameters.Add("UserVideoItem", video);

            await Shell.Current.GoToAsync("scorePage", true, parameters);

            actInd.IsVisible = false;
            actInd.IsRunning = false;

        }

        private void listViewJoinClass_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Either button acts only on the selected request, and only while its status is still
            // "等待审核".
            btnAgree.IsEnabled = true;
            btnReject.IsEnabled = true;

        }

        private async void btnAgree_Clicked(object sender, EventArgs e)
        {
            if (listViewJoinClass.SelectedItem == null)
            {
                return;
            }

            JoinClassItem jc = listViewJoinClass.SelectedItem as JoinClassItem;

            if (jc.ReviewStatus != "等待审核")
            {
                return;
            }


            // The old time is kept so the status and the time can both be put back if the review
            // fails.
            DateTime oldTime = jc.ReviewTime;
            jc.ReviewStatus = "同意";
            jc.ReviewTime = DateTime.Now;

            // A review the server refuses leaves the request waiting in the list.
            if (await mainViewModel.joinClassService.ReviewJoinClass(jc) == null)
            {
                jc.ReviewStatus = "等待审核";
                jc.ReviewTime = oldTime;
                return;
            }

            // A request that has been reviewed leaves the teacher's pending list.
            mainViewModel.TeacherJoinClassItems.Remove(jc);
        }

        private async void btnReject_Clicked(object sender, EventArgs e)
        {
            if (listViewJoinClass.SelectedItem == null)
            {
                return;
            }

            JoinClassItem jc = listViewJoinClass.SelectedItem as JoinClassItem;

            if (jc.ReviewStatus != "等待审核")
            {
                return;
            }


            DateTime oldTime = jc.ReviewTime;
            // Same flow as agreeing, with the status "拒绝".
            jc.ReviewStatus = "拒绝";
            jc.ReviewTime = DateTime.Now;

            // A review the server refuses leaves the request waiting in the list.
            if (await mainViewModel.joinClassService.ReviewJoinClass(jc) == null)
            {
                jc.ReviewStatus = "等待审核";
                jc.ReviewTime = oldTime;
                return;
            }

            mainViewModel.TeacherJoinClassItems.Remove(jc);
        }

        private async void imgBtnCreate_Clicked(object sender, EventArgs e)
        {
            // The teacher's classes are loaded first, so CreateMissionPage's ClassesViewModel
            // setter can copy a filled ClassItems list.
            await classesViewModel.GetClassesByTeacher(user.localUser.Id);

            var parameters = new Dictionary<string, object>
                {

                    { "ClassesViewModel", classesViewModel },

                };

            await Shell.Current.GoToAsync("createMissionPage", true, parameters);
        }

        private void imageTapGes_Tapped(object sender, TappedEventArgs e)
        {
            Image sourceImg = sender as Image;
            if (sourceImg != null)
            {
                // Grows the preview from scale 0 to 1 over 200 ms using the tapped image's source;
                // taps whose sender is not an Image are ignored.
                imgPreview.Source = sourceImg.Source;
                imgPreview.IsVisible = true;
                imgPreview.Scale = 0;
                imgPreview.ScaleTo(1,200);
            }

        }

        private async void imgPreviewTapGes_Tapped(object sender, TappedEventArgs e)
        {
            imgPreview.Scale = 1;
            await imgPreview.ScaleTo(0, 200);
            // Hidden only after the shrink has finished, so the image stays visible while it
            // shrinks.
            imgPreview.IsVisible = false;
        }

        private void listViewTeacherMissions_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The mission is read from the view model's SelectedTeacherMission, not from the event
            // args.
            Mission mission = mainViewModel.SelectedTeacherMission;

            if (userVideoViewModel == null)
            {
                return;
            }

            // A cleared selection empties the video list instead of loading one.
            if (mission == null)
            {
                if (userVideoViewModel.userVideos != null)
                {
                    userVideoViewModel.userVideos.Clear();
                }
                return;
            }

            userVideoViewModel.LoadUserVideosByMission(mission.Id);
        }

        private async void imgBtnMissionUsersVideos_Clicked(object sender, EventArgs e)
        {
            if (userVideoViewModel == null)
            {
                return;
            }

            var parameters = new Dictionary<string, object>
                {

                    { "UVVM", userVideoViewModel },

                };

            // The same UserVideoViewModel instance goes to the videos page, so it shows whatever
            // the selected mission loaded.
            await Shell.Current.GoToAsync("usersVideosPage", true, parameters);
        }

        private async void imgBtnTeacherMissions_Clicked(object sender, EventArgs e)
        {
            if (mainViewModel == null || mainViewModel.TeacherMissions == null)
            {
                return;
            }

            // Navigation is skipped until TeacherMissions has been loaded; the four shared view
            // models go under these keys.
            var parameters = new Dictionary<string, object>
                {

                    { "MainViewModel", mainViewModel },
                    { "UserVideoViewModel", userVideoViewModel },
                    { "ClassesViewModel", classesViewModel },
                    { "UserViewModel", user },

                };

            await Shell.Current.GoToAsync("teacherMissionsPage", true, parameters);
        }

        private async void imgBtnClose_Clicked(object sender, EventArgs e)
        {
            if (mainViewModel == null)
            {
                return;
            }

            // Nothing can be closed until teacher missions exist; after that, a mission must be
            // selected and the teacher must confirm.
            if (mainViewModel.TeacherMissions == null || mainViewModel.TeacherMissions.Count == 0)
            {
                return;
            }

            if (mainViewModel.SelectedTeacherMission == null)
            {
                await DisplayAlert("提醒", "请选择任务" , "确定");
                return;
            }

            var confirm = await this.DisplayAlert("提醒！","确认提前结束《"+ mainViewModel.SelectedTeacherMission.Name + "》任务？", "确认", "取消");

            if (confirm) {
                // A mission the server did not close stays in the list.
                if (await mainViewModel.missionService.CloseMission(mainViewModel.SelectedTeacherMission) != null)
                    mainViewModel.TeacherMissions.Remove(mainViewModel.SelectedTeacherMission);
            }

        }

        private void SegmentedControl_SelectedIndexChanged(object sender, SelectedIndexEventArgs e)
        {
            // Index 0 shows multiChart together with horsMemo; any other index shows barChart
            // together with labUnit.
            if (e.SelectedIndex == 0) {
                multiChart.IsVisible = true;
                barChart.IsVisible = false;
                horsMemo.IsVisible = true;
                labUnit.IsVisible = false;

            } else {
                barChart.IsVisible = true;
                multiChart.IsVisible = false;
                horsMemo.IsVisible = false;
                labUnit.IsVisible = true;

            }

        }
    }
}
