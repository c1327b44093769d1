/*
 * Handles joining a class by invite code and lists join requests. VerifyInviteCode looks the code
 * up and stores the class it finds in classItem, which RequestJoin then reads, so verification has
 * to come first. RequestJoin checks login, the verified class and, for non-teachers, VIP days. It
 * then sends the request and puts the returned record at the top of joinClassItems, replacing an
 * earlier entry for the same user and class. The three Get methods each replace joinClassItems
 * with the requests for one user, one teacher or one class.
 */
using System;
using System.Collections.Generic;

using cymeNo.Models;
using cymeNo.Services;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;

namespace cymeNo.ViewModels
{
    public class JoinClassViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// An auto property with no change event of its own; methods that replace or change it call
        /// OnPropertyChanged themselves.
        /// </summary>
        public ObservableCollection<JoinClassItem> joinClassItems { get; set; }
        /// <summary>
        /// Public fields back the notifying properties below, and writing a field directly raises
        /// no change event.
        /// </summary>
        public ClassItem classitem;
        public string invitecode;
        public string reviewinfo;

        /// <summary>
        /// These setters raise the event only when the value actually changes, so assigning an
        /// equal value again sends no notification.
        /// </summary>
        public ClassItem classItem
        {
            get => classitem;
            set
            {
                if (classitem != value)
                {
                    classitem = value;
                    OnPropertyChanged(nameof(classItem));
                }
            }
        }

        public string inviteCode
        {
            get => invitecode;
            set
            {
                if (invitecode != value)
                {
                    invitecode = value;
                    OnPropertyChanged(nameof(inviteCode));
                }
            }
        }
        public string reviewInfo
        {
            get => reviewinfo;
            set
            {
                if (reviewinfo != value)
                {
                    reviewinfo = value;
                    OnPropertyChanged(nameof(reviewInfo));
                }
            }
        }
        public JoinClassService joinClassService;
        public ClassService classService;


        /// <summary>
        /// Supplies localUser, whose Id, VIP days and teacher flag the methods below read.
        /// </summary>
        private UserViewModel user;

        public JoinClassViewModel(UserViewModel u)
        {
            user = u;
            joinClassItems = new ObservableCollection<JoinClassItem>();
            joinClassService = new JoinClassService();
            classService = new ClassService();
        }


        public async void GetJoinClassesByUser()
        {
            JoinClassItem jc = new JoinClassItem();
            jc.UserId = user.localUser.Id;
            List<JoinClassItem> j = await joinClassService.GetJoinClassesByUser(jc);

            // The list is replaced when the service reports success or when a list came back.
            if (joinClassService.responseInfo.IsSuccess || j != null)
            {
                joinClassItems = new ObservableCollection<JoinClassItem>(j);
                OnPropertyChanged(nameof(joinClassItems));
            }
        }

        public async void GetJoinClassedByTeacher(string teacherid)
        {
            JoinClassItem jc = new JoinClassItem();
            jc.TeacherId = teacherid;
            List<JoinClassItem> j = await joinClassService.GetJoinClassesByTeacher(jc);

            if (joinClassService.responseInfo.IsSuccess || j != null)
            {
                joinClassItems = new ObservableCollection<JoinClassItem>(j);
                OnPropertyChanged(nameof(joinClassItems));
            }
        }

        public async void GetJoinClassesByClass(string classid)
        {
            JoinClassItem jc = new JoinClassItem();
            jc.ClassId = classid;
            List<JoinClassItem> j = await joinClassService.GetJoinClassesByClass(jc);

            if (joinClassService.responseInfo.IsSuccess || j != null)
            {
                joinClassItems = new ObservableCollection<JoinClassItem>(j);
                OnPropertyChanged(nameof(joinClassItems));
            }
        }


        public ICommand cmdVerifyInviteCode => new Command(VerifyInviteCode);
        private async void VerifyInviteCode()
        {
            if (string.IsNullOrWhiteSpace(inviteCode))
            {
                reviewInfo = "请正确输入邀请码";
                return;
            }

            // The lookup overwrites classItem even when it fails, so a class verified earlier is
            // not kept.
            classItem = await classService.QueryInviteCode(inviteCode);

            if (classService.responseInfo.IsSuccess)
            {
                // Combines the teacher's name and the class name so the user can confirm the class
                // before joining.
                reviewInfo = classItem.TeacherName + "老师的" + classItem.Name;
            }
            else
            {
                reviewInfo = classService.responseInfo.ContentString;
            }


        }

        public ICommand cmdRequestJoin => new Command(RequestJoin);
        private async void RequestJoin()
        {
            if (user == null || user.localUser == null)
            {
                reviewInfo = "请先登录";
                return;
            }

            if (classItem == null || classItem.Id == null || classItem.Id == "")
            {
                reviewInfo = "请先正确验证班级信息";
                return;
            }

            // Students need at least one VIP day left, while teachers pass whatever their VIP
            // days.
            if (user.localUser.VipValidDays <= 0 && !user.localUser.IsTeacher)
            {
                reviewInfo = "您的VIP期限无效，购买VIP会员卡后可使用此功能。";
                return;
            }

            JoinClassItem jc = new JoinClassItem();
            jc.UserId = user.localUser.Id;
            jc.ClassId = classItem.Id;
            jc.TeacherId = classItem.TeacherId;
            jc.TeacherName = classItem.TeacherName;
            jc.TeacherImageUrl = classItem.TeacherImageUrl;
            jc.ClassName = classItem.Name;
            jc.JoinTime = DateTime.Now;
            // Every new request starts with the same fixed review-status text.
            jc.ReviewStatus = "等待审核";

            JoinClassItem j = await joinClassService.JoinClass(jc);

            // The local list changes only when a record came back and the service also reports
            // success.
            if (j != null && joinClassService.responseInfo.IsSuccess)
            {
                JoinClassItem existingItem = null;
                // If several entries match, only the last one found is removed; re-requesting a
                // listed class therefore replaces its entry, and the new record sits at index 0.
                foreach (var item in joinClassItems)
                {
                    if (j.UserId == item.UserId && j.ClassId == item.ClassId)
                    {
                        existingItem = item;
                    }
                }
                if (existingItem != null)
                {
                    joinClassItems.Remove(existingItem);
                }
                joinClassItems.Insert(0, j);
                OnPropertyChanged(nameof(joinClassItems));
            }
            else
            {
                reviewInfo = joinClassService.responseInfo.ContentString;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
          => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    }
}
