using System;
using System.Windows;
using System.Windows.Controls;

namespace EwEcpDownloaderAddin.View
{
    /// <summary>
    /// Login page shown in the side pane until the user asks to connect.
    /// </summary>
    public class ConnectionPage : Window
    {
        public event Action<ConnectionPage> UserClickOnConnectEvent;

        public ConnectionPage()
        {
            Title = NonTranslatableResource.ElectricalContentPortal;
            WindowStyle = WindowStyle.None;

            var connectButton = new Button { Content = "Connect", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            connectButton.Click += (sender, e) => UserClickOnConnectEvent?.Invoke(this);
            Content = connectButton;
        }
    }
}
