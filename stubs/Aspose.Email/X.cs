namespace Aspose.Email { internal static class X {} }
