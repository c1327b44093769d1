/*
 * Runs a page that lists a user's classes, bound to a ClassesViewModel that Shell navigation hands
 * in through the query property. Each assignment of that view model rebinds the page and removes
 * toolbar items by role: teachers keep create, delete and share, and other users keep only join.
 * Share builds a popup in code from the selected class, with buttons that copy its invite code or
 * pass a message and a download link to the system share sheet. Delete first awaits the service's
 * CloseClass and only then removes the item from the view model's ClassItems.
 */
using CommunityToolkit.Maui.Views;
using cymeNo.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using cymeNo.Models;
using cymeNo.Services;
using static cymeNo.Helper.FtpConstant;
using cymeNo.Helper;

namespace cymeNo.Views
{
    [QueryProperty(nameof(ClassesViewModel), nameof(ClassesViewModel))]
    public partial class UserClassesPage : ContentPage
    {
        ClassesViewModel? classesViewModel;
        /// <summary>
        /// The setter stores the value, raises the change, and then calls
        /// OnClassesVeiwModelChanged, so BindingContext and the toolbar follow every assignment
        /// made by navigation.
        /// </summary>
        public ClassesViewModel? ClassesViewModel
        {
            get => classesViewModel;
            set
            {
                classesViewModel = value;
                OnPropertyChanged();
                OnClassesVeiwModelChanged();
            }
        }

        /// <summary>
        /// This instance is used only by btnDeleteClass_Clicked; the toolbar delete handler calls
        /// the view model's own classService instead.
        /// </summary>
        ClassService classService;
        /// <summary>
        /// Holds the popup from the latest share click; each click replaces it with a new one.
        /// </summary>
        Popup? popup;
        public UserClassesPage()
        {
            InitializeComponent();
            classService = new ClassService();
        }

        /// <summary>
        /// If the view model, its user or localUser is null, only BindingContext changes and every
        /// toolbar item stays. Items are only ever removed here and never added back, so a later
        /// assignment with the other role leaves the earlier removals in place.
        /// </summary>
        public void OnClassesVeiwModelChanged()
        {
            BindingContext = ClassesViewModel;
            if (classesViewModel != null && classesViewModel.user!=null&& classesViewModel.user.localUser != null)
            {
                if (classesViewModel.user.localUser.IsTeacher == false)
                {
                    ToolbarItems.Remove(toolBarItemAddClass);
                    ToolbarItems.Remove(toolBarItemDeleteClass);
                    ToolbarItems.Remove(toolBarItemShareClass);
                    // The empty view text appears when ClassItems is empty; students are told to
                    // get an invite code from their teacher, and teachers to create and share a
                    // class.
                    cvClasses.EmptyView = $"先加入班级\r\n请向你的老师获取邀请码";
                }
                else
                {
                    ToolbarItems.Remove(toolBarItemJoinClass);
                    cvClasses.EmptyView = "先创建班级\r\n分享班级，邀请学生";
                }
            }

        }

        /// <summary>
        /// Passes this same view model instance to createClassPage under the key
        /// "ClassesViewModel", which matches the query property name the pages use to receive it.
        /// </summary>
        private void btnCreateClass_Clicked(object sender, EventArgs e)
        {
            var navigationParameter = new Dictionary<string, object>
            {
                [nameof(ClassesViewModel)] = classesViewModel
            };

            Shell.Current.GoToAsync("createClassPage", navigationParameter);
        }

        /// <summary>
        /// Returns silently when there is no view model or no selected class. A class is removed
        /// from the list only after the awaited CloseClass has completed.
        /// </summary>
        private async void btnDeleteClass_Clicked(object sender, EventArgs e)
        {
            if (ClassesViewModel == null || ClassesViewModel.selectedClassItem == null)
            {

                return;
            }
            if (await DisplayAlert("提醒！", "确认永久删除班级？", "确认", "取消"))
            {
                await classService.CloseClass(ClassesViewModel.selectedClassItem);
                ClassesViewModel.ClassItems.Remove(ClassesViewModel.selectedClassItem);
            }
        }

        private void cvClasses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Copies the tapped image's source into imgPreview and grows it from scale 0 to 1 over 200
        /// ms. The animation is not awaited, so the handler returns at once.
        /// </summary>
        private void imageTapGes_Tapped(object sender, TappedEventArgs e)
        {
            if(sender is Image image)
            {
                imgPreview.Source = image.Source;
                imgPreview.IsVisible = true;
                imgPreview.Scale = 0;
                imgPreview.ScaleTo(1, 200);
            }
        }
        /// <summary>
        /// Because the shrink animation is awaited, imgPreview is hidden only after it has reached
        /// scale 0.
        /// </summary>
        private async void imgPreviewTapGes_Tapped(object sender, TappedEventArgs e)
        {
            imgPreview.Scale = 1;
            await imgPreview.ScaleTo(0, 200);
            imgPreview.IsVisible = false;

        }


        /// <summary>
        /// Same navigation as btnCreateClass_Clicked, with the shared view model passed as the
        /// parameter.
        /// </summary>
        private void toolBarItemAddClass_Clicked(object sender, EventArgs e)
        {
            var navigationParameter = new Dictionary<string, object>
            {
                [nameof(ClassesViewModel)] = classesViewModel
            };

            Shell.Current.GoToAsync("createClassPage", navigationParameter);
        }

        /// <summary>
        /// Same flow as btnDeleteClass_Clicked, but it uses the view model's classService rather
        /// than the page's own instance.
        /// </summary>
        private async void toolBarItemDeleteClass_Clicked(object sender, EventArgs e)
        {
            if (classesViewModel == null || classesViewModel.selectedClassItem == null)
            {

                return;
            }
            if (await DisplayAlert("提醒！", "确认永久删除班级？", "确认", "取消"))
            {
                await classesViewModel.classService.CloseClass(classesViewModel.selectedClassItem);
                classesViewModel.ClassItems.Remove(classesViewModel.selectedClassItem);
            }
        }

        private async void toolBarItemShareClass_Clicked(object sender, EventArgs e)
        {
           if (classesViewModel == null || classesViewModel.selectedClassItem == null)
           {
                return;
           }
           // The screen width in pixels divided by density gives device-independent units; 0.8 of
           // that is used for both sides, so the popup is square. For example, 1080 px at density
           // 3 gives 360, and 0.8 × 360 gives a 288 × 288 popup.
           popup = new() 
           {
                Size = new Microsoft.Maui.Graphics.Size((DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density) *0.8, (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density) *0.8),
                Color = Color.FromRgb(0, 151, 167),
                CanBeDismissedByTappingOutsideOfPopup=true,
            };
            // One column with four auto-sized rows. Each section below is added at column 0 and
            // rows 0 to 3 in turn.
            var grid = new Grid
            {
                
                Margin=10,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)}
                }
            };
            // 0row
            #region 班级信息

            grid.Add(new HorizontalStackLayout
            {
                HorizontalOptions=LayoutOptions.Center,
                Margin=new Thickness(10),
                Children=
                {
                    new Label
                    {
                        Text="班级信息"
                    }
                }
            }, 0, 0);

            #endregion

            // 1row
            #region 邀请码
            var copyButton = new ImageButton 
            {
                HeightRequest=30,
                WidthRequest=30,
                VerticalOptions=LayoutOptions.Center,
                Source = ImageSource.FromFile("copy.png"),
                Margin=new Thickness(10,0,10,0)
            };
            // Pressed grows the button to 1.5, Released snaps it to 1.5 and shrinks it back to 1,
            // and Clicked copies the invite code.
            copyButton.Pressed += H1imgbtncopy_Pressed;
            copyButton.Released += H1imgbtncopy_Released;
            copyButton.Clicked += H1imgbtncopy_Clicked;

            var shareButton = new ImageButton
            {
                HeightRequest=30,
                WidthRequest=30,
                VerticalOptions=LayoutOptions.Center,
                Source = ImageSource.FromFile("wechat.png"),
            };
            shareButton.Clicked += H1imgbtnshare_Clicked;

            grid.Add(
                    new HorizontalStackLayout
                    {
                        Margin=new Thickness(10),
                        Children=
                        { 
                            new Label
                            {
                                // The invite code text is read once, when the popup is built.
                                VerticalOptions=LayoutOptions.Center,
                                Text="邀请码："
                            },
                            new Label()
                            {
                                VerticalOptions=LayoutOptions.Center,
                                Text=classesViewModel.selectedClassItem.InviteCode,
                            },
                            copyButton,
                            shareButton,
                        }
                    }
                ,0,1);
            #endregion
            // 2row
            #region 创建时间
            grid.Add(
                    new HorizontalStackLayout
                    {
                        Margin=new Thickness(10),
                        Children=
                        {
                            new Label
                            {
                                // The creation time uses 24-hour format, so 3:05 pm on the ninth
                                // shows as "...-09 15:05:00".
                                Text="创建时间："
                            },
                            new Label
                            {
                                Text=classesViewModel.selectedClassItem.CreateTime.ToString("yyyy-MM-dd HH:mm:ss")
                            }
                        }
                    }
                ,0,2);
            #endregion
            // 3row
            #region 备注
            grid.Add(new HorizontalStackLayout
            {
                Margin=new Thickness(10),
                Children=
                {
                    new Label
                    {
                        Text="备注："
                    },
                    new Label
                    {
                        Text=classesViewModel.selectedClassItem.Description
                    }
                }
            }, 0, 3);
            #endregion

            popup.Content = grid;
            // Awaits until the popup closes, which can happen by tapping outside it.
            await this.ShowPopupAsync(popup);
        }

        /// <summary>
        /// Needs a view model, a user, a localUser and a selected class, and returns silently if
        /// any of them is null. The message combines the teacher's name, the class name and the
        /// invite code.
        /// </summary>
        private async void H1imgbtnshare_Clicked(object sender, EventArgs e)
        {
            if(classesViewModel==null)
            {
                return;
            }
            if(classesViewModel.user==null)
            {
                return;
            }
            if (classesViewModel.user.localUser == null)
            {
                return;
            }
            if(classesViewModel.selectedClassItem==null)
            {
                return;
            }
            string tName = classesViewModel.user.localUser.Name;
            string cName=classesViewModel.selectedClassItem.Name;
            string textMessage = $"{tName}老师邀请你加入[{cName}]班，快来卡卡练琴输入邀请码加入班级吧。" +
                $"你的邀请码是  " + classesViewModel.selectedClassItem.InviteCode;
            // The link points to the app package at "/apk/kk.apk", appended to
            // FtpConstant.FileUrl. The title names the class.
            await ShareUri(textMessage, FtpConstant.FileUrl + "/apk/kk.apk", $"老师邀请你加入[{cName}]班");
        }

        /// <summary>
        /// Wraps text, title and link into a single ShareTextRequest, and the platform share sheet
        /// decides how each target uses them.
        /// </summary>
        public async Task ShareUri(string text,string uri, string title)
        {
            ShareTextRequest shareTextRequest = new ShareTextRequest()
            {
                Text = text,
                Title=title,
                Uri=uri
            };

            await Share.RequestAsync(shareTextRequest);
        }



        /// <summary>
        /// Reads selectedClassItem at the moment of the click, not the item the popup was built
        /// from. The clipboard write is not awaited.
        /// </summary>
        private void H1imgbtncopy_Clicked(object sender, EventArgs e)
        {
            Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(classesViewModel.selectedClassItem.InviteCode);
        }

        /// <summary>
        /// Starts at the 1.5 scale reached on press and animates back to normal size over 100 ms.
        /// </summary>
        private void H1imgbtncopy_Released(object sender, EventArgs e)
        {
            (sender as ImageButton).Scale = 1.5;
            (sender as ImageButton).ScaleTo(1, 100);
        }

        /// <summary>
        /// Resets the scale to 1 and then enlarges the button to 1.5 over 100 ms as press feedback.
        /// </summary>
        private void H1imgbtncopy_Pressed(object sender, EventArgs e)
        {
            (sender as ImageButton).Scale = 1;
            (sender as ImageButton).ScaleTo(1.5, 100);
        }

        /// <summary>
        /// Navigates to joinClassPage with animation enabled. Unlike create, it passes no view
        /// model parameter.
        /// </summary>
        private void toolBarItemJoinClass_Clicked(object sender, EventArgs e)
        {
            Shell.Current.GoToAsync("joinClassPage",true);
        }
    }
}
