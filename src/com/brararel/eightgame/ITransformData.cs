/*
 * Contract for reading and writing an object's active flag plus its X, Y, Z and XR, YR, ZR values,
 * each as a double.
 */
namespace com.brararel.eightgame
{
	public interface ITransformData
	{
        void SetActive(bool Active);
        bool GetActive();
        void SetX(double X);
        double GetX();
        void SetY(double Y);
        double GetY();
        void SetZ(double Z);
        double GetZ();
        void SetXR(double XR);
        double GetXR();
        void SetYR(double YR);
        double GetYR();
        void SetZR(double ZR);
        double GetZR();
    }
}
