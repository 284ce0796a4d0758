/*
 * Defines the app's alert dialogs and shows them as UniRx observables that emit which button the
 * user chose. ShowAlert looks up a DialogDefinition by key, refuses to stack a second alert on the
 * same canvas, and may answer at once without any UI when a skip setting applies. Otherwise it
 * picks LoadAlert1 or LoadAlert2 depending on whether the definition has a negative button. Both
 * loaders build the dialog from a prefab chosen by screen orientation. Skip state is shared
 * between the in-memory temporarySkipSet and the persisted SettingDataRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Lip;

public static class AlertUtil
{
    /// <summary>
    /// Lookup keys have no hyphen, while the Code shown to the user has one. Each Message goes
    /// through string.Format, so any literal brace added here must be doubled. Only C002 and C003
    /// pass a sixth argument, which names the setting key that lets the user skip the dialog.
    /// </summary>
    static Dictionary<string, DialogDefinition> Messages = new Dictionary<string, DialogDefinition> {
        { "A001", new DialogDefinition("A-001", "更新情報", "最新バージョンを利⽤できます。", "はい") },
        { "A004",  new DialogDefinition("A-004", "ご利用エラー", "USBデバックがONになっています。OFFにしてください。", "OK") },
        { "A005",  new DialogDefinition("A-005", "規約同意", "規約に同意いただけない場合、当サービスはご利⽤できません。", "終了する", "戻る") },
        { "A006",  new DialogDefinition("A-006", "ログインエラー", "登録されているアカウントとパスワードが⼀致しません。⼊⼒内容を確認して下さい。", "OK") },
        { "A009",  new DialogDefinition("A-009", "規約同意エラー", "利用規約を理解して同意した場合は、チェックボックスをチェックしてください。", "OK") },
        { "A012",  new DialogDefinition("A-012", "エラー情報の送信", "前回起動時に発生したエラー情報をサーバーに送信しますか？", "はい", "キャンセル") },
        { "A013",  new DialogDefinition("A-013", "キャッシュの削除", "キャッシュを削除し、アプリを再起動します。", "はい", "キャンセル") },
        { "A014",  new DialogDefinition("A-014", "認証エラー", "デバイスの認証台数が上限に達したため、ログアウトします。", "OK") },
        { "B001",  new DialogDefinition("B-001", "メールアドレスエラー", "メールアドレスに使⽤できる⽂字は英数字、「.」「-」「_」です。ただし、「..」「.-」のように連続したり、@の直前に使⽤することはできません。「スペース(空⽩)」も使⽤できません。またGmail、iCloudメール、通信キャリアのメールをお使いください。", "OK") },
        { "B003",  new DialogDefinition("B-003", "送信完了", "登録済みメールアドレスまたは電話番号に、認証番号を送信しました。入力したメールアドレスや電話番号が間違っていた場合は、登録⼿続きを最初からやり直してください。", "OK") },
        { "B004",  new DialogDefinition("B-004", "認証エラー", "認証番号が間違っています。", "OK") },
        { "B005",  new DialogDefinition("B-005", "パスワードエラー", "パスワードは英数字を混ぜた8⽂字以上です。", "OK") },
        { "B006",  new DialogDefinition("B-006", "パスワードエラー", "再⼊⼒したパスワードが⼀致しません。", "OK") },
        { "B008",  new DialogDefinition("B-008", "登録完了", "新規登録を完了しました。", "はじめる") },
        { "B009",  new DialogDefinition("B-009", "入力エラー", "入力内容が間違っています。再度入力してください。", "OK") },
        { "C001",  new DialogDefinition("C-001", "ダウンロードキャンセル", "ダウンロードをキャンセルしますか？", "はい", "いいえ") },
        { "C002",  new DialogDefinition("C-002", "モバイル回線", "モバイル回線で動画をダウンロードすると通信料が⾼額になる場合があります。動画をダウンロードしますか？", "ダウンロード", "キャンセル", "AllowAirDownload") },
        { "C003",  new DialogDefinition("C-003", "モバイル回線", "モバイル回線で動画を視聴すると、通信料が⾼額になる場合があります。動画を再⽣しますか︖", "再生する", "キャンセル", "AllowAirStreaming") },
        { "C006",  new DialogDefinition("C-006", "再生エラー", "ご利⽤の端末のメモリ不⾜が原因で、再⽣が中断されました。バックグラウンドで⽴ち上がっているアプリを終了していただくか、ご利⽤端末の再起動をした後に、再度お試しください。", "OK") },
        { "C007",  new DialogDefinition("C-007", "再生エラー", "現在、外部出⼒に対応していないため動画を再⽣できません。", "OK") },
        { "C008",  new DialogDefinition("C-008", "ダウンロード中", "ダウンロード中です。完了するまでお待ち下さい。", "OK") },
        { "D003",  new DialogDefinition("D-003", "空き容量警告", "ストレージの空き容量が不足しているため、ダウンロードに失敗する可能性があります。続行しますか？", "続行する", "キャンセル") },
        { "D005",  new DialogDefinition("D-005", "通信エラー", "サーバーと通信できませんでした。通信環境をご確認の上、再度ダウンロードして下さい。", "OK") },
        { "D006",  new DialogDefinition("D-006", "モバイル回線アラート", "モバイル回線で動画をダウンロードすると通信料が⾼額になる場合があります。モバイル回線でダウンロードを⾏うには、設定＞アプリ設定＞”Wi-Fi接続時のみダウンロードを⾏う”をオフにして下さい。", "ダウンロード", "キャンセル") },
        { "E003",  new DialogDefinition("E-003", "すべて削除確認", "この端末からダウンロードファイルをすべて削除しますか？", "削除する", "キャンセル") },
        { "E004",  new DialogDefinition("E-004", "削除確認", "この動画のダウンロードファイルを端末から削除しますか？削除しても、再ダウンロードできます。", "削除する", "キャンセル") },
        { "F001",  new DialogDefinition("F-001", "通信エラー", "通信エラーが発⽣しました。電波の良いところで再度試してください。", "OK") },
        { "G001",  new DialogDefinition("G-001", "ログアウト", "ログアウトしますか︖", "はい", "キャンセル") },
        { "G002",  new DialogDefinition("G-002", "ユーザー名エラー", "ユーザー名は20⽂字以内です。", "OK") },
        { "G003",  new DialogDefinition("G-003", "パスワードエラー", "現在のパスワードが間違っています。", "OK") },
        { "G004",  new DialogDefinition("G-004", "パスワードエラー", "パスワードは英数字を混ぜた8⽂字以上です。", "OK") },
        { "G005",  new DialogDefinition("G-005", "パスワードエラー", "再⼊⼒したパスワードが間違っています。", "OK") },
        { "G006",  new DialogDefinition("G-006", "パスワード変更完了", "パスワードを変更しました。", "OK") },
        { "G007",  new DialogDefinition("G-007", "アカウント削除の手続き", "登録済みメールアドレスまたは電話番号にメールを送信しました。アカウント削除するためには、メールに記載の手順に従い手続きを完了してください。", "OK") },
        { "G008",  new DialogDefinition("G-008", "送信失敗", "サーバーの処理に失敗しました。時間を置いてから再度試してください。", "OK") },
        { "G009",  new DialogDefinition("G-009", "アカウント削除 最終確認", "あなたのアカウントを削除します。本当によろしいですか？（最終確認）", "削除する", "キャンセル") },
        { "G010",  new DialogDefinition("G-010", "アカウント削除 完了", "あなたのアカウントを削除しました。またのご利⽤をお待ちしております。", "OK") },
        { "G011",  new DialogDefinition("G-011", "アカウント削除 中断", "あなたのアカウント削除の処理を中断しました。", "OK") },
        { "G012",  new DialogDefinition("G-012", "アカウント削除エラー", "アカウント削除に同意いただいた場合は、チェックボックスをチェックしてください。", "OK") },
        { "G013",  new DialogDefinition("G-013", "ハンドルネーム変更完了", "ハンドルネームを変更しました。", "OK") },
        { "H001",  new DialogDefinition("H-001", "送信完了", "登録済みメールアドレスまたは電話番号にメールを送信しました。内容をご確認ください。", "OK") },
        { "H002",  new DialogDefinition("H-002", "送信完了", "登録済みメールアドレスまたは電話番号に、認証番号を送信しました。入力したメールアドレスや電話番号が間違っていた場合は、登録⼿続きを最初からやり直してください。", "OK") },
        { "H003",  new DialogDefinition("H-003", "認証番号エラー", "認証番号が間違っています。", "OK") },
        { "H004",  new DialogDefinition("H-004", "パスワードエラー", "再⼊⼒したパスワードが⼀致しません。", "OK") },
        { "H005",  new DialogDefinition("H-005", "送信完了", "お問い合わせを送信しました。内容を確認後、担当者よりご連絡させていただきます。", "OK") },
        { "H006",  new DialogDefinition("H-006", "パスワード変更完了", "パスワードを変更しました。", "OK") },
        { "H007",  new DialogDefinition("H-007", "パスワードエラー", "パスワードは英数字を混ぜた8⽂字以上です。", "OK") },
        { "K001",  new DialogDefinition("K-001", "メールドメインエラー", "ご⼊⼒いただいたドメインは、当サービスではご利⽤できません。Gmail、iCloudメール、通信キャリアのメールをお使いください。", "OK") },
        { "K002",  new DialogDefinition("K-002", "送信完了", "登録済みメールアドレスまたは電話番号に、認証番号を送信しました。入力したメールアドレスや電話番号が間違っていた場合は、登録⼿続きを最初からやり直してください。", "OK") },
        { "K003",  new DialogDefinition("K-003", "認証番号エラー", "認証番号が間違っています。", "OK") },
        { "K004",  new DialogDefinition("K-004", "メールアドレスエラー", "メールアドレスに使⽤できる⽂字は英数字、「.」「-」「_」です。ただし、「..」「.-」のように連続したり、@の直前に使⽤することはできません。「スペース(空⽩)」も使⽤できません。またGmail、iCloudメール、通信キャリアのメールをお使いください。", "OK") },
        { "K006",  new DialogDefinition("K-006", "送信完了", "新しく登録したメールアドレスまたは電話番号に、認証番号を送信しました。入力したメールアドレスや電話番号が間違っていた場合は、登録⼿続きを最初からやり直してください。", "OK") },
        { "K007",  new DialogDefinition("K-007", "認証番号エラー", "認証番号が間違っています。", "OK") },
        { "K008",  new DialogDefinition("K-008", "パスワードエラー", "パスワードは英数字を混ぜた8⽂字以上です。", "OK") },
        { "K009",  new DialogDefinition("K-009", "パスワードエラー", "再⼊⼒したパスワードが⼀致しません。", "OK") },
        { "K010",  new DialogDefinition("K-010", "ログイン方法変更完了", "ログイン方法を変更しました。", "OK") },
        { "Q001",  new DialogDefinition("Q-001", "購入期間エラー", "この動画は、現在⼊⼿できません。", "OK") },
        { "Q004",  new DialogDefinition("Q-004", "読み取りエラー", "読み取られた2次元バーコードは、正しくありません。", "OK") },
        { "Q005",  new DialogDefinition("Q-005", "読み取りエラー", "読み取られた2次元バーコードは、不正なコードです。", "OK") },
        { "Q006",  new DialogDefinition("Q-006", "読み取りエラー", "読み取られた2次元バーコードは、既に使⽤済みです。", "OK") },
        { "Q007",  new DialogDefinition("Q-007", "読み取りエラー", "読み取られた2次元バーコードが選択された動画に対応していません。", "OK") },
        { "Q008",  new DialogDefinition("Q-008", "読み取り成功", "２次元バーコードの読み取りに成功しました。", "OK") },
        { "Q014",  new DialogDefinition("Q-014", "カメラアクセス許可", "カメラへのアクセスが拒否されました。", "OK") },
        { "X001",  new DialogDefinition("X-001", "エラー", "エラーが発生しました。", "OK") },
        { "X002",  new DialogDefinition("X-002", "通信エラー", "サーバーと通信できませんでした。通信環境をご確認ください。", "OK") },
    };

    /// <summary>
    /// Immutable description of one dialog. The setters are private, so values are fixed once the
    /// table is built.
    /// </summary>
    private class DialogDefinition
    {
        /// <summary>
        /// A null negative gives a one-button dialog. A null skipif means the dialog is never
        /// skipped and its "toggle" child stays hidden.
        /// </summary>
        public DialogDefinition(string code, string title, string message, string positive, string negative = null, string skipif = null)
        {
            Code = code;
            Title = title;
            Message = message;
            PositiveButton = positive;
            NegativeButton = negative;
            SkipIf = skipif;
        }
        public string Code { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string PositiveButton { get; private set; }
        public string NegativeButton { get; private set; }
        public string SkipIf { get; private set; }
    }

    /// <summary>
    /// Failed means nothing was shown (unknown key, or another alert was already open). No is the
    /// left button. Yes is the right button. Always is the right button with the skip toggle on, or
    /// a skip setting that was already stored.
    /// </summary>
    public enum AlertResult
    {
        Failed,
        No,
        Yes,
        Always
    }

    /// <summary>
    /// Holds SkipIf keys that the user confirmed without ticking the toggle. It lives only in
    /// memory until it is cleared, whereas ticking the toggle writes to SettingDataRepository.
    /// </summary>
    static HashSet<string> temporarySkipSet = new HashSet<string>();

    public static void ClearTemporarySkipSetting()
    {
        temporarySkipSet.Clear();
    }

    /// <summary>
    /// Checks run in this order: unknown key, an alert already open, temporary skip, persisted
    /// skip. Only then is the dialog built. Each early exit returns Observable.Return, which emits
    /// one result and completes.
    /// </summary>
    public static IObservable<AlertResult> ShowAlert(this GameObject parent, string key, object arg = null)
    {
        // Alerts attach under the "Canvas" found by Util.FindAncestors. When that lookup yields
        // null, they attach under the caller's own transform instead.
        var target = Util.FindAncestors(parent, "Canvas")?.transform ?? parent.transform;

        if (!Messages.ContainsKey(key))
        {
            Util.Log($"Dialog {key} not found");
            return Observable.Return(AlertResult.Failed);
        }

        // Allows one alert per target at a time. The check happens when ShowAlert is called, not
        // when the returned observable is subscribed.
        if (Util.FindDescendants(target.gameObject, "bg_alert") != null) {
            Util.Log($"Other dialog was present, resign {key}");
            return Observable.Return(AlertResult.Failed);
        }

        var message = Messages[key];
        // A temporary skip takes precedence and returns Yes. A persisted true setting returns
        // Always. In both cases no dialog object is created.
        if (message.SkipIf != null)
        {
            if (temporarySkipSet.Contains(message.SkipIf))
            {
                return Observable.Return(AlertResult.Yes);
            }
            if (SettingDataRepository.Instance.Value.GetBool(message.SkipIf))
            {
                return Observable.Return(AlertResult.Always);
            }
        }
        var title = message.Title;
        // With arg left null and no placeholders in the text, the message comes out unchanged.
        var msg = string.Format(message.Message, arg);

        // An empty or whitespace-only negative label is treated the same as a missing one.
        if (string.IsNullOrWhiteSpace(message.NegativeButton))
        {
            // The code is appended on its own line. For example, key "B004" produces the message
            // text followed by "\r\n(B-004)".
            return LoadAlert1(target, title, $"{msg}\r\n({message.Code})", message.SkipIf, message.PositiveButton);
        }
        else
        {
            return LoadAlert2(target, title, $"{msg}\r\n({message.Code})", message.SkipIf, message.PositiveButton, message.NegativeButton);
        }
    }

    /// <summary>
    /// A cold observable: nothing is instantiated until subscription, and each subscription builds
    /// its own dialog. The right button emits exactly one result and then completes.
    /// </summary>
    public static IObservable<AlertResult> LoadAlert1(Transform parent, string title, string msg, string skipIf, string btn1)
    {
        return Observable.Create<AlertResult>(observer =>
        {
            // When height equals width, the landscape prefab is used.
            var variant = (Screen.height > Screen.width) ? "alert1_portrait" : "alert1";
            var prefab = Resources.Load($"Alert/{variant}");
            var alertObject = UnityEngine.Object.Instantiate(prefab, parent, false) as GameObject;
            Util.FindDescendants(alertObject, "txt_title").GetComponent<Text>().text = title;
            Util.FindDescendants(alertObject, "txt_msg").GetComponent<Text>().text = msg;
            Util.FindDescendants(alertObject, "text_right").GetComponent<Text>().text = btn1;
            // With the toggle on, the answer is persisted and Always is emitted. With it off, the
            // key goes only into temporarySkipSet, so the dialog is still skipped with Yes until
            // ClearTemporarySkipSetting runs. The object is destroyed after OnCompleted.
            Util.FindDescendants(alertObject, "btn_right").GetComponent<Button>().onClick.AddListener(() => {
                var result = AlertResult.Yes;
                if (skipIf != null && Util.FindDescendants(alertObject, "toggle").GetComponent<Toggle>().isOn) {
                    result = AlertResult.Always;
                    SettingDataRepository.Instance.Value.SetBool(skipIf, true);
                }
                else if (skipIf != null)
                {
                    temporarySkipSet.Add(skipIf);
                }
                observer.OnNext(result);
                observer.OnCompleted();
                UnityEngine.Object.Destroy(alertObject);
            });
            // The toggle is shown only when the dialog has a skip key, matching the skipIf checks
            // in the click handler.
            LazyLoadUIUtil.SetVisible(Util.FindDescendants(alertObject, "toggle"), skipIf != null);
            LazyLoadUIUtil.SetVisible(alertObject, true);

            // Disposing a subscription before any click removes the dialog without emitting a
            // result.
            return Disposable.Create(() => {
                UnityEngine.Object.Destroy(alertObject);
            });
        });
    }

    /// <summary>
    /// Same flow as LoadAlert1, with a second, left-hand button whose label is btn2.
    /// </summary>
    public static IObservable<AlertResult> LoadAlert2(Transform parent, string title, string msg, string skipIf, string btn1, string btn2)
    {
        return Observable.Create<AlertResult>(observer => {
            var variant = (Screen.height > Screen.width) ? "alert2_portrait" : "alert2";
            var prefab = Resources.Load($"Alert/{variant}");
            var alertObject = UnityEngine.Object.Instantiate(prefab, parent, false) as GameObject;
            Util.FindDescendants(alertObject, "txt_title").GetComponent<Text>().text = title;
            Util.FindDescendants(alertObject, "txt_msg").GetComponent<Text>().text = msg;
            Util.FindDescendants(alertObject, "text_right").GetComponent<Text>().text = btn1;
            // The left label's child is named "txt_left", while the right one uses "text_right".
            Util.FindDescendants(alertObject, "txt_left").GetComponent<Text>().text = btn2;
            Util.FindDescendants(alertObject, "btn_right").GetComponent<Button>().onClick.AddListener(() => {
                var result = AlertResult.Yes;
                if (skipIf != null && Util.FindDescendants(alertObject, "toggle").GetComponent<Toggle>().isOn) {
                    result = AlertResult.Always;
                    SettingDataRepository.Instance.Value.SetBool(skipIf, true);
                }
                else if (skipIf != null)
                {
                    temporarySkipSet.Add(skipIf);
                }
                observer.OnNext(result);
                observer.OnCompleted();
                UnityEngine.Object.Destroy(alertObject);
            });
            // The left button always emits No and leaves all skip state untouched, whatever the
            // toggle shows.
            Util.FindDescendants(alertObject, "btn_left").GetComponent<Button>().onClick.AddListener(() => {
                observer.OnNext(AlertResult.No);
                observer.OnCompleted();
                UnityEngine.Object.Destroy(alertObject);
            });
            LazyLoadUIUtil.SetVisible(Util.FindDescendants(alertObject, "toggle"), skipIf != null);
            LazyLoadUIUtil.SetVisible(alertObject, true);
            return Disposable.Create(() => {
                UnityEngine.Object.Destroy(alertObject);
            });
        });
    }
}
