// Stand-in for xLua's own tutorial types, with only what the generated wraps use.
namespace Tutorial
{
    public interface ICalc
    {
        int add(int a, int b);
    }

    public class Calc : ICalc
    {
        public int add(int a, int b)
        {
            return a + b;
        }
    }

    public class BaseClass
    {
    }

    public enum TestEnum
    {
    }

    public class DerivedClass : BaseClass
    {
        public enum TestEnumInner
        {
        }
    }

    public static class DerivedClassExtensions
    {
    }

    public class CSCallLua
    {
        public interface ItfD
        {
        }
    }
}
