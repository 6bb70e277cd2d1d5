using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Forms; // 추가: Screen 클래스 사용
using System.Drawing; // 추가: Rectangle 사용

namespace AccompanyPC.Common
{
    public class WindowScaleHelper
    {
        /// <summary>
        /// 창 크기를 화면 해상도에 따라 Dpi를 고려해 조정합니다.
        /// </summary>
        /// <param name="window">크기를 조정할 창</param>
        /// <param name="baseWidth">기준 해상도 너비</param>
        /// <param name="baseHeight">기준 해상도 높이</param>
        /// <returns>계산된 배율 값</returns>
        public static double ApplyScale(Window window, ScaleTransform scaleTransform, double baseWidth, double baseHeight)
        {
            // A missing window or transform changes nothing and reports a scale of 1.0.
            if (window == null || scaleTransform == null)
                return 1.0;

            // The sizes come from the current Width/Height, so each call shrinks an already scaled
            // window again.
            var originalWidth = window.Width;
            var originalHeight = window.Height;

            // 현재 창이 있는 화면의 작업 영역(WorkingArea) 정보를 가져옴
            var hwnd = new WindowInteropHelper(window).Handle;
            // WorkingArea leaves out the taskbar, so the fit uses the usable space of the monitor
            // holding the window.
            var screen = Screen.FromHandle(hwnd);
            var workingArea = screen.WorkingArea;
            double screenWidth = workingArea.Width;
            double screenHeight = workingArea.Height;

            // 기준 해상도 대비 화면 비율 계산
            double scaleX = screenWidth / baseWidth;
            double scaleY = screenHeight / baseHeight;
            // The smaller ratio keeps proportions. E.g. 1600x900 against 1920x1080 gives 0.833,
            // then floor(82.5)/100 = 0.82.
            double scale = Math.Min(scaleX, scaleY);
            // Scale이 1.0 이하일 때만 줄이기 (기준해상도보다 작을 때만 축소)
            if (scale < 1.0)
            {
                // 픽셀 정렬 보정: 약간의 안전 여백(0.99) 적용 후 0.01 단위 내림
                scale = Math.Floor((scale * 0.99) * 100) / 100.0; // 0.84~0.85 등에서 안정화

                // 내부 스케일 적용
                scaleTransform.ScaleX = scale;
                scaleTransform.ScaleY = scale;

                // 창 크기도 사용자 요구대로 축소 적용 (원본 유지)
                window.Width = originalWidth * scale;
                window.Height = originalHeight * scale;

                // 화소 스냅 및 눈금 정렬 옵션
                window.UseLayoutRounding = true;
                window.SnapsToDevicePixels = true;

                // 창 전체 렌더링 비트맵 스케일 모드 - 축소 시 디테일 살리기
                RenderOptions.SetBitmapScalingMode(window, BitmapScalingMode.HighQuality);
                RenderOptions.SetEdgeMode(window, EdgeMode.Unspecified);
            }

            // 계산된 배율이 1.0보다 크면 반환값은 1.0 (원본 크기 유지)
            if (scale > 1.0) scale = 1.0;

            // Screens at or above the base size get 1.0 and the window is left untouched.
            return scale;
        }
    }
} // namespace AccompanyPC.Common
