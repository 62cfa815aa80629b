/*
 * Lets the player pick a piece colour. A click forwards this item's name to ChoosePinUI, whose
 * onChoosePin event reaches every enabled item. The item whose name matches drops to y -10, shows
 * its highlight and sets GS.userPinType, while every other item rises to 30 and hides its
 * highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PinChhose : MonoBehaviour, IPointerClickHandler
{
    public bool isChoose;
    public RectTransform _pin;
    public GameObject pinSelect;
    public UserType _type;

    void OnEnable()
    {
        ChoosePinUI.onChoosePin += OnPinChosen;
    }

    void OnDisable()
    {
        ChoosePinUI.onChoosePin -= OnPinChosen;
    }

    private void OnPinChosen(string str)
    {
        GS.Inst.PlaySFX(0);
      
        Vector3 _tmpPos = _pin.localPosition;
        if (str == name)
        {
            _tmpPos.y = -10;            
            isChoose = true;
            pinSelect.SetActive(true);

            GS.Inst.userPinType = _type;
        }
        else            
        {
            _tmpPos.y = 30;
            isChoose = false;
            pinSelect.SetActive(false);
        }

        iTween.MoveTo(_pin.gameObject, iTween.Hash("y", _tmpPos.y, "time", 0.3f, "islocal", true));        
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ChoosePinUI.Inst.OnChoosePIN(name);
    }

}//class
