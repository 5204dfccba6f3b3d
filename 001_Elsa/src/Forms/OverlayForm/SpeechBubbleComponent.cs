using System.Drawing;
using System.Net;

namespace Elsa.Forms.OverlayForm;

public class SpeechBubbleComponent : WebViewCaptureDrawable
{
    /// <summary>Space between the capture's edge and the bubble, in pixels.</summary>
    public int EdgePadding { get; set; } = 4;

    /// <summary>Border width in pixels.</summary>
    public int Border { get; set; } = 1;

    /// <summary>Corner radius in pixels.</summary>
    public int Radius { get; set; } = 6;

    /// <summary>Space between the border and the message, in pixels.</summary>
    public int SpeechBubblePadding { get; set; } = 6;

    /// <summary>The CSS font family the message is set in (emoji fonts follow it).</summary>
    public string FontFamily { get; set; } = "Meiryo";

    /// <summary>Font size in pixels.</summary>
    public int FontSize { get; set; } = 12;

    /// <summary>
    /// Only Message is HTML-encoded. The padding, border, radius, color and font values are
    /// inserted into the CSS exactly as given.
    /// </summary>
    protected override string GetHtml()
    {
        return @"<!DOCTYPE html>
<html lang=""en"">
<head>
<meta charset=""utf-8"">
<meta name=""viewport"" content=""width=device-width, initial-scale=1"">
<style>
html,body{margin:0;padding:0;width:100%;height:100%;overflow:hidden;background:transparent;}
.wrap{width:100%;height:100%;padding:" + EdgePadding + @"px;box-sizing:border-box;display:flex;}
.bubble{
width:100%;
height:100%;
box-sizing:border-box;
position:relative;
background:#fff;
border:" + Border + @"px solid " + HtmlColor + @";
border-radius:" + Radius + @"px;
padding:" + SpeechBubblePadding + @"px;
font-family:" + FontFamily + @",Segoe UI Emoji,Segoe UI Symbol;
font-size:" + FontSize + @"px;
line-height:1.25;
color:" + HtmlColor + @";
white-space:normal;
word-break:break-word;
overflow:hidden;
}
</style>
</head>
<body>
<div class=""wrap""><div class=""bubble"">
" + WebUtility.HtmlEncode(Message) + @"
</div></div>
</body>
</html>
";
    }
}
