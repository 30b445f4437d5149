/*
 * Implements a WPF control that edits an IPv4 address both as four byte properties and as one
 * combined IpAddress property, all of them dependency properties that bind two-way by default.
 * Property-changed callbacks keep the two views in step: a new IpAddress is split into the four
 * bytes, and any change to a byte rebuilds IpAddress, with two flags stopping each side from
 * echoing back into the other. OnApplyTemplate looks up to four TextBoxes in the template and
 * wires them to mouse-wheel stepping, separator keys that jump to the next box, and clipboard copy
 * and paste of the whole address.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;

namespace ALDARIO.Common.WpfIpInput
{
    public class IpV4Input : Control
    {
        #region Part names
        /// <summary>
        /// Names the template must give its four TextBoxes; a part that is absent is skipped rather
        /// than treated as an error.
        /// </summary>
        private const string PART_FirstByteTextBox = "PART_FirstByteTextBox";
        private const string PART_SecondByteTextBox = "PART_SecondByteTextBox";
        private const string PART_ThirdByteTextBox = "PART_ThirdByteTextBox";
        private const string PART_FourthByteTextBox = "PART_FourthByteTextBox";
        #endregion

        #region Members
        /// <summary>
        /// Template TextBoxes, null until OnApplyTemplate runs or when the template lacks that
        /// named part.
        /// </summary>
        private TextBox _firstByteInput;
        private TextBox _secondByteInput;
        private TextBox _thirdByteInput;
        private TextBox _fourthByteInput;

        /// <summary>
        /// True while ipAddressChanged writes the four bytes one by one, so singleByteChanged does
        /// not rebuild IpAddress from a half-updated mix of old and new bytes.
        /// </summary>
        private bool _ipAddressChanging;
        /// <summary>
        /// True while singleByteChanged assigns IpAddress, so ipAddressChanged does not split that
        /// address back into the bytes that just produced it.
        /// </summary>
        private bool _singleByteChanging;
        #endregion

        #region Static constructor
        static IpV4Input()
        {
            // Makes WPF look up the default style, and with it the template holding the PART_
            // TextBoxes, under this control's type key instead of Control's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IpV4Input), new FrameworkPropertyMetadata(typeof(IpV4Input)));
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Builds an IPv4 address from the current byte values; with the defaults 172, 17, 36 and
        /// 244 it yields 172.17.36.244.
        /// </summary>
        private IPAddress getIp()
        {
            return new IPAddress(getIpBytes());
        }

        private byte[] getIpBytes()
        {
            return new byte[] { FirstByte, SecondByte, ThirdByte, FourthByte };
        }
        #endregion

        #region Public properties
        public IPAddress IpAddress
        {
            get { return (IPAddress)GetValue(IpAddressProperty); }
            set { SetValue(IpAddressProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so until a byte changes or a value is assigned, IpAddress is null
        /// while the bytes hold their defaults; onCopyExecuted falls back to getIp for that case.
        /// </summary>
        public static readonly DependencyProperty IpAddressProperty = DependencyProperty.Register("IpAddress",
            typeof(IPAddress),
            typeof(IpV4Input), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(ipAddressChanged)));

        private static void ipAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IpV4Input ipInput = d as IpV4Input;
            // A null new value fails the type test, so clearing IpAddress leaves the four bytes as
            // they were.
            if (ipInput != null
                && e.NewValue is IPAddress)
            {
                if (!ipInput._singleByteChanging)
                {
                    ipInput._ipAddressChanging = true;
                    IPAddress ip = (IPAddress)e.NewValue;
                    // An IPv4 address gives four bytes; an IPv6 address gives sixteen, of which
                    // only the first four reach the byte properties.
                    byte[] ipBytes = ip.GetAddressBytes();
                    ipInput.FirstByte = ipBytes[0];
                    ipInput.SecondByte = ipBytes[1];
                    ipInput.ThirdByte = ipBytes[2];
                    ipInput.FourthByte = ipBytes[3];
                    ipInput._ipAddressChanging = false;
                }
            }
        }

        public byte FirstByte
        {
            get { return (byte)GetValue(FirstByteProperty); }
            set { SetValue(FirstByteProperty, value); }
        }

        /// <summary>
        /// All four byte properties share singleByteChanged, and their defaults together form
        /// 172.17.36.244.
        /// </summary>
        public static readonly DependencyProperty FirstByteProperty = DependencyProperty.Register("FirstByte",
            typeof(byte),
            typeof(IpV4Input), new FrameworkPropertyMetadata((byte)172,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(singleByteChanged)));

        public byte SecondByte
        {
            get { return (byte)GetValue(SecondByteProperty); }
            set { SetValue(SecondByteProperty, value); }
        }

        public static readonly DependencyProperty SecondByteProperty = DependencyProperty.Register("SecondByte",
            typeof(byte),
            typeof(IpV4Input), new FrameworkPropertyMetadata((byte)17,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(singleByteChanged)));

        public byte ThirdByte
        {
            get { return (byte)GetValue(ThirdByteProperty); }
            set { SetValue(ThirdByteProperty, value); }
        }

        public static readonly DependencyProperty ThirdByteProperty = DependencyProperty.Register("ThirdByte",
            typeof(byte),
            typeof(IpV4Input), new FrameworkPropertyMetadata((byte)36,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(singleByteChanged)));

        public byte FourthByte
        {
            get { return (byte)GetValue(FourthByteProperty); }
            set { SetValue(FourthByteProperty, value); }
        }

        public static readonly DependencyProperty FourthByteProperty = DependencyProperty.Register("FourthByte",
            typeof(byte),
            typeof(IpV4Input), new FrameworkPropertyMetadata((byte)244,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(singleByteChanged)));

        /// <summary>
        /// Any single byte change replaces IpAddress with a new address built from all four bytes,
        /// which also pushes it to a two-way binding source.
        /// </summary>
        private static void singleByteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IpV4Input ipv4Input = d as IpV4Input;
            if (ipv4Input != null)
            {
                if (!ipv4Input._ipAddressChanging)
                {
                    ipv4Input._singleByteChanging = true;
                    ipv4Input.IpAddress = ipv4Input.getIp();
                    ipv4Input._singleByteChanging = false;
                }
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Re-reads the template parts and attaches handlers each time a template is applied; boxes
        /// missing from the template get no handlers or commands.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _firstByteInput = GetTemplateChild(PART_FirstByteTextBox) as TextBox;
            _secondByteInput = GetTemplateChild(PART_SecondByteTextBox) as TextBox;
            _thirdByteInput = GetTemplateChild(PART_ThirdByteTextBox) as TextBox;
            _fourthByteInput = GetTemplateChild(PART_FourthByteTextBox) as TextBox;

            //текстовые команды
            CommandBinding copyBinding = new CommandBinding(ApplicationCommands.Copy,
                onCopyExecuted, onCanExecuteCopy);
            // Cut is routed to the copy handlers, and onCanExecuteCopy reports false for any
            // command other than Copy, so Cut stays disabled in these boxes.
            CommandBinding cutBinding = new CommandBinding(ApplicationCommands.Cut,
                onCopyExecuted, onCanExecuteCopy);
            CommandBinding pasteBinding = new CommandBinding(ApplicationCommands.Paste,
                onPasteExecuted, onCanExecutePaste);
            //подпишемся на текстовые события и команды
            if (_firstByteInput != null)
            {
                // The same three CommandBinding objects are added to every box, so copy and paste
                // act on the whole address whichever box has focus.
                _firstByteInput.MouseWheel += new MouseWheelEventHandler(firstByteInput_MouseWheel);
                _firstByteInput.KeyDown += new KeyEventHandler(firstByteInput_KeyDown);
                _firstByteInput.CommandBindings.Add(copyBinding);
                _firstByteInput.CommandBindings.Add(cutBinding);
                _firstByteInput.CommandBindings.Add(pasteBinding);
            }

            if (_secondByteInput != null)
            {
                _secondByteInput.MouseWheel += new MouseWheelEventHandler(secondByteInput_MouseWheel);
                _secondByteInput.KeyDown += new KeyEventHandler(secondByteInput_KeyDown);
                _secondByteInput.CommandBindings.Add(copyBinding);
                _secondByteInput.CommandBindings.Add(cutBinding);
                _secondByteInput.CommandBindings.Add(pasteBinding);
            }

            if (_thirdByteInput != null)
            {
                _thirdByteInput.MouseWheel += new MouseWheelEventHandler(thirdByteInput_MouseWheel);
                _thirdByteInput.KeyDown += new KeyEventHandler(thirdByteInput_KeyDown);
                _thirdByteInput.CommandBindings.Add(copyBinding);
                _thirdByteInput.CommandBindings.Add(cutBinding);
                _thirdByteInput.CommandBindings.Add(pasteBinding);
            }

            if (_fourthByteInput != null)
            {
                _fourthByteInput.MouseWheel += new MouseWheelEventHandler(fourthByteInput_MouseWheel);
                _fourthByteInput.KeyDown += new KeyEventHandler(fourthByteInput_KeyDown);
                _fourthByteInput.CommandBindings.Add(copyBinding);
                _fourthByteInput.CommandBindings.Add(cutBinding);
                _fourthByteInput.CommandBindings.Add(pasteBinding);
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// One wheel notch steps the byte by one; in the default unchecked context 255 steps up to
        /// 0 and 0 steps down to 255, and a zero delta changes nothing.
        /// </summary>
        private void firstByteInput_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                FirstByte++;
            else if (e.Delta < 0)
                FirstByte--;
        }

        /// <summary>
        /// Period, comma and numpad decimal move focus to the next box, and marking the key handled
        /// keeps the separator out of the text.
        /// </summary>
        private void firstByteInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemPeriod
                || e.Key == Key.OemComma
                || e.Key == Key.Decimal)
            {
                // Hands focus within this control's focus scope to the second box; the other
                // KeyDown handlers follow the same pattern for the next box.
                FocusManager.SetFocusedElement(this, _secondByteInput);
                e.Handled = true;
            }
        }

        private void secondByteInput_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                SecondByte++;
            else if (e.Delta < 0)
                SecondByte--;
        }

        private void secondByteInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemPeriod
                || e.Key == Key.OemComma
                || e.Key == Key.Decimal)
            {
                FocusManager.SetFocusedElement(this, _thirdByteInput);
                e.Handled = true;
            }
        }

        private void thirdByteInput_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                ThirdByte++;
            else if (e.Delta < 0)
                ThirdByte--;
        }

        private void thirdByteInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemPeriod
                || e.Key == Key.OemComma
                || e.Key == Key.Decimal)
            {
                FocusManager.SetFocusedElement(this, _fourthByteInput);
                e.Handled = true;
            }
        }

        private void fourthByteInput_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                FourthByte++;
            else if (e.Delta < 0)
                FourthByte--;
        }

        /// <summary>
        /// The last box has no next box, so separators are only swallowed here.
        /// </summary>
        private void fourthByteInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemPeriod
                || e.Key == Key.OemComma
                 || e.Key == Key.Decimal)
            {
                e.Handled = true;
            }
        }

        #region Copy-paste
        /// <summary>
        /// Marking the query handled stops it here, so only this binding decides whether Copy or
        /// Cut is offered.
        /// </summary>
        private void onCanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Command == ApplicationCommands.Copy;
            e.Handled = true;
        }

        private void onCopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Copies the full dotted address rather than the selected text, using the byte values
            // when IpAddress is still null.
            Clipboard.SetText((IpAddress ?? getIp()).ToString());
        }

        /// <summary>
        /// Paste is offered whenever the clipboard holds any text; whether it parses is checked
        /// only on execution.
        /// </summary>
        private void onCanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Clipboard.ContainsText();
            e.Handled = true;
        }

        private void onPasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string text = Clipboard.GetText().Replace(".00", ".0")
                                             .Replace(".01", ".1")
                                             .Replace(".02", ".2")
                                             .Replace(".03", ".3")
                                             .Replace(".04", ".4")
                                             .Replace(".05", ".5")
                                             .Replace(".06", ".6")
                                             .Replace(".07", ".7")
                                             .Replace(".08", ".8")
                                             .Replace(".09", ".9");
            IPAddress ip;
            // Text that does not parse is ignored, leaving the address unchanged; a parsed address
            // goes through IpAddress, so ipAddressChanged spreads it into the four bytes.
            if (IPAddress.TryParse(text, out ip))
                IpAddress = ip;
        }
        #endregion
        #endregion
    }
}
