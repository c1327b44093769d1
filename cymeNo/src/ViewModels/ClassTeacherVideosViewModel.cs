/*
 * Splits one teacher's videos into those attached to a class and those not, lists both with the
 * newest RecordTime first, and lets the user move single videos between the two lists. A video
 * counts as attached when a ClassTeacherVideos link's UserVideoId matches its Id.
 * LoadClassTeacherVideos fills both observable lists, and the attach, detach and tap commands then
 * change them one video at a time. Each command calls the service first and updates local state
 * after. classTeachersVideoList keeps the link records that detaching searches for a link's own
 * Id, so every attach also stores the link it gets back. SelectedClassItem must be set before
 * attaching, because its Id names the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using cymeNo.Models;
using cymeNo.Services;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;

namespace cymeNo.ViewModels
{
    public class ClassTeacherVideosViewModel : INotifyPropertyChanged
    {
        public List<UserVideo> teacherVideoList;
        /// <summary>
        /// Link records for the class; detaching looks a link up here by video Id, so entries must
        /// stay in step with teacherVideosAdded.
        /// </summary>
        public List<ClassTeacherVideos> classTeachersVideoList;
        private readonly Services.UserVideoService userVideoService;
        private readonly Services.ClassTeacherVideoService classTeacherVideoService;
        public bool isteacher;

        /// <summary>
        /// These plain auto properties raise no change event of their own, which is why every
        /// method that replaces or edits them calls OnPropertyChanged with these exact names
        /// afterwards.
        /// </summary>
        public ObservableCollection<UserVideo> teacherVideosAdded { get; set; }
        public ObservableCollection<UserVideo> teacherVideosNotAdded { get; set; }
        public ClassItem SelectedClassItem;

        /// <summary>
        /// When the class has no attached videos, only a teacher has their own videos loaded as
        /// candidates.
        /// </summary>
        public bool IsTeacher
        {
            get => isteacher;
            set
            {
                isteacher = value;
                OnPropertyChanged(nameof(IsTeacher));
            }
        }
        public ClassTeacherVideosViewModel()
        {
            userVideoService = new();
            classTeacherVideoService = new();

            teacherVideoList = new();
            classTeachersVideoList = new();
        }

        /// <summary>
        /// async void means callers cannot await this, so the collections may be null or stale
        /// right after it returns. If the class has no attached videos, the "added" list is
        /// emptied and only a teacher gets the "not added" list. Otherwise, if the teacher has no
        /// videos, neither collection is touched.
        /// </summary>
        public async void LoadClassTeacherVideos(string classid, string teacherid)
        {
            classTeachersVideoList = await classTeacherVideoService.GetClassTeacherVideos(classid);

            if(classTeachersVideoList == null || classTeachersVideoList.Count == 0)
            {
                // Nothing is attached to this class: no video of a class shown before stays listed.
                teacherVideosAdded = new();
                OnPropertyChanged("teacherVideosAdded");
                if (IsTeacher)
                {
                    teacherVideoList = await userVideoService.GetUserVideosByUser(teacherid);
                    if(teacherVideoList == null || teacherVideoList.Count == 0)
                    {
                        return;
                    }
                    List<UserVideo> uvs = teacherVideoList.OrderByDescending(uservideo => uservideo.RecordTime).ToList();

                    teacherVideosNotAdded = new(uvs);
                    OnPropertyChanged("teacherVideosNotAdded");
                }
            }
            else
            {
                teacherVideoList = await userVideoService.GetUserVideosByUser(teacherid);
                if (teacherVideoList == null || teacherVideoList.Count == 0)
                {
                    return;
                }
                teacherVideosAdded = new();
                teacherVideosNotAdded = new();

                foreach(UserVideo video in teacherVideoList.OrderByDescending(uservideo => uservideo.RecordTime).ToList())
                {
                    // For example, links for videos A and C put A and C into the added list and B
                    // into the not-added list, each keeping the RecordTime order.
                    if (classTeachersVideoList.Where(c => c.UserVideoId == video.Id).FirstOrDefault() == null)
                    {
                        teacherVideosNotAdded.Add(video);
                    }
                    else
                    {
                        teacherVideosAdded.Add(video);
                    }
                }

                OnPropertyChanged("teacherVideosAdded");
                OnPropertyChanged("teacherVideosNotAdded");
            }
        }

        public async void AddClassTeacherVideoTapped(UserVideo uv)
        {

            if (classTeachersVideoList == null)
            {
                classTeachersVideoList = new List<ClassTeacherVideos>();
            }

            if (teacherVideosAdded == null)
            {
                teacherVideosAdded = new();
            }
            // The server call comes first, and the returned link is kept locally so that a later
            // detach can find its Id.
            ClassTeacherVideos ctv = await classTeacherVideoService.AddClassTeacherVideo(SelectedClassItem.Id, uv.Id);

            classTeachersVideoList.Add(ctv);
            teacherVideosAdded.Add(uv);
            teacherVideosNotAdded.Remove(uv);

            OnPropertyChanged("teacherVideosAdded");
            OnPropertyChanged("teacherVideosNotAdded");
        }
        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public ICommand SelectUserVideoTapCmd => new Command<UserVideo>(SelectUserVideoTapped);
        void SelectUserVideoTapped(UserVideo uv)
        {
            if (uv == null)
                return;

            // Not awaited, since the method is async void, so navigating back starts while the
            // attach may still be running.
            AddClassTeacherVideoTapped(uv);

            Shell.Current.GoToAsync("..", true);
        }

        public ICommand DeleteCommand => new Command<UserVideo>(DeleteClassTeacherVideoTapped);
        async void DeleteClassTeacherVideoTapped(UserVideo uv)
        {

            // Only an attached video has a link record; tapping any other video does nothing.
            ClassTeacherVideos ctv = classTeachersVideoList.Where(c => c.UserVideoId == uv.Id).FirstOrDefault();
            if (ctv == null)
                return;
            await classTeacherVideoService.DeleteClassTeacherVideo(ctv.Id);

            classTeachersVideoList.Remove(ctv);
            teacherVideosAdded.Remove(uv);

            if (teacherVideosNotAdded == null)
            {
                teacherVideosNotAdded = new();
            }
            // The video is appended at the end, so the not-added list is out of RecordTime order
            // until the next load.
            teacherVideosNotAdded.Add(uv);


            OnPropertyChanged("teacherVideosAdded");
            OnPropertyChanged("teacherVideosNotAdded");
        }

        public ICommand TeacherVideoTapCmd => new Command<UserVideo>(TeacherVideoTapped);
        void TeacherVideoTapped(UserVideo uv)
        {
            if (uv == null)
                return;

            // The review page receives the video under the key UserVideoItem, so this key must
            // match the one that page reads.
            Dictionary<string, object> parameters = new()
            {
                { "UserVideoItem", uv },
            };

            Shell.Current.GoToAsync($"userVideoReviewPage", /* animate: */ true, parameters);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name only when called from a setter; the methods above
        /// pass the collection names explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
          => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
