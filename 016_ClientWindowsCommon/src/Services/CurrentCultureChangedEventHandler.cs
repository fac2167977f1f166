namespace Client.Windows.Common.Services
{
    public delegate void CurrentCultureChangedEventHandler(object sender, CurrentCultureChangedEventArgs e);
}
