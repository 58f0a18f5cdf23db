using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace ZenneNo
{
	public partial class ImageHelper
	{
	}

}
