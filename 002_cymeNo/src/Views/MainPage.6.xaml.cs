using cymeNo.Class;
using cymeNo.Models.RequestBody;
using cymeNo.Models.ResponseBody;
using cymeNo.Services;

namespace cymeNo.Views
{
    public partial class MainPage : ContentPage
    {
    }
}
