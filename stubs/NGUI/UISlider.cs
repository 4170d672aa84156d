// Stands in for the NGUI UI toolkit: a slider, a progress bar that the user sets (value, onChange).
public class UISlider : UIProgressBar {
}
